using UnityEngine;

namespace ModHelperUnity.Data
{
	/// <summary>
	/// Класс с параметрами Паддинга (отступы текста от краёв картинки, на которой он стоит)
	/// </summary>
	public class Padding
	{
		/// <summary>
		/// Отступ слева
		/// </summary>
		public int left = 0;
		/// <summary>
		/// Отступ справа
		/// </summary>
		public int right = 0;
		/// <summary>
		/// Отступ сверху
		/// </summary>
		public int top = 0;
		/// <summary>
		/// Отступ снизу
		/// </summary>
		public int bottom = 0;


		/// <summary>
		/// Конструктор без аргументов 
		/// </summary>
		public Padding()
		{
		}

		/// <summary>
		/// Конструктор со всеми аргументами
		/// </summary>
		/// <param name="left">Отступ слева</param>
		/// <param name="right">Отступ справа</param>
		/// <param name="top">Отступ сверху</param>
		/// <param name="bottom">Отступ снизу</param>
		public Padding(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		/// <summary>
		/// The argument order left, right, top, bottom matches the RectOffset constructor.
		/// </summary>
		public RectOffset GetRect() => new RectOffset(left, right, top, bottom);
		public override string ToString() => $"left: {left}, right: {right}, top: {top}, bottom: {bottom}";
	}
}
