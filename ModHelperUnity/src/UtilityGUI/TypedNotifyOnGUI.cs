/*
 * Draws the current notification with Unity's immediate-mode GUI: a background texture scaled to
 * the screen, with a rich-text label on top whose alpha fades in and out. Fonts named in the
 * settings are preloaded from Resources after base initialization; other fonts are created from OS
 * fonts on demand and cached per size. The show, steady and hide stage overrides move currentAlpha
 * toward targetAlpha before the base stage logic runs, and the start overrides set that target to
 * 1 or 0.
 */
using ModHelper.Interfaces;
using ModHelperUnity.Data;
using ModHelperUnity.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;
using static ModHelperUnity.UtilityUI;

namespace ModHelperUnity.UtilityGUI
{
	/// <summary>
	/// Компонент показа нотификаций в виде текстуры и стоящего на ней текста.
	/// Можно указать размер шрифта, отступы (паддинги) текстов от краёв картинки и позицию оповещения на экране.
	/// </summary>
	public class TypedNotifyOnGUI : TypedNotifyBase
	{
		/// <summary>
		/// Текущая прозрачность оповещения
		/// </summary>
		private float currentAlpha;
		/// <summary>
		/// Целевая прозрачность оповещения
		/// </summary>
		private float targetAlpha;
		/// <summary>
		/// Шрифты, загруженные из ресурсов
		/// </summary>
		protected Dictionary<string, Font> fonts;

		/// <summary>
		/// Конструктор без аргументов
		/// </summary>
		public TypedNotifyOnGUI()
		{
		}


		/// <summary>
		/// Runs base initialization first and only then reads Settings.notifyParameters; the font
		/// dictionary is rebuilt from scratch on each call.
		/// </summary>
		public override void ForcePostInit(string folderPath, IDebugLogger logger = null, Func<string, byte[]> customFileReader = null)
		{
			base.ForcePostInit(folderPath, logger, customFileReader);

			try
			{
				fonts = new Dictionary<string, Font>();
				foreach (TypedNotifyParameters item in Settings.notifyParameters)
				{
					// A failing entry, including a null one, is logged and the loop goes on to the
					// next entry.
					try
					{
						string path = item.fontPath;
						if (!fonts.ContainsKey(path))
						{
							// Resources.Load returns null when no font asset is at the path, so
							// that path is not cached and GetFont later tries an OS font with that
							// name.
							Font font = Resources.Load<Font>(path);
							if (font != null)
								fonts.Add(path, font);
						}
					}
					catch (Exception e)
					{
						logger?.LogError($"TypedNotifyOnGUI loading font: {e}");
					}
				}
			}
			catch (Exception e)
			{
				logger?.LogError($"TypedNotifyOnGUI PostInit: {e}");
			}
		}


		/// <summary>
		/// Получение шрифта по пути. Если он не загружен ассетом заранее,
		/// создаётся шрифт ОС с этим именем и размером.
		/// </summary>
		/// <param name="path">Путь к шрифту</param>
		/// <param name="size">Размер</param>
		protected Font GetFont(string path, int size)
		{
			try
			{
				// A preloaded font is returned whatever the size; OS fonts are cached under path
				// plus size, e.g. "Arial_19", so each scaled size is created once. If fonts is
				// still null, the exception is logged and null returned, and the label keeps the
				// skin font.
				if (this.fonts.ContainsKey(path))
					return fonts[path];

				string key = $"{path}_{size}";
				if (this.fonts.ContainsKey(key))
					return fonts[key];

				Font font = Font.CreateDynamicFontFromOSFont(path, size);
				if (font != null)
					fonts.Add(key, font);

				return font;
			}
			catch (Exception e)
			{
				logger?.LogError($"finding font: {e}");
			}

			return null;
		}

		/// <summary>
		/// Вычисление плавности смены прозрачности
		/// </summary>
		/// <param name="baseDuration">Базовая длительность смены прозрачности, указанная в настройках</param>
		protected virtual void SetupAlpha(float baseDuration)
		{
			// The per-frame step is deltaTime / baseDuration, so a full 0 to 1 change takes
			// baseDuration seconds; e.g. 1 s at 0.02 s frames adds 0.02 per frame.
			if (!Mathf.Approximately(currentAlpha, targetAlpha))
				currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, Time.deltaTime / baseDuration);
		}

		protected override void UpdateProcessShowAnimation()
		{
			SetupAlpha(CurrentNotifyParameters.showFadeAnimationDuration);
			base.UpdateProcessShowAnimation();
		}

		protected override void UpdateProcessNoAnimationStage()
		{
			// Any alpha left unfinished from the fade-in keeps moving here, at the slower rate of
			// showMessageDuration.
			SetupAlpha(CurrentNotifyParameters.showMessageDuration);
			base.UpdateProcessNoAnimationStage();
		}

		protected override void UpdateProcessHideAnimation()
		{
			SetupAlpha(CurrentNotifyParameters.hideFadeAnimationDuration);
			base.UpdateProcessHideAnimation();
		}

		protected override void StartShowAnimation()
		{
			base.StartShowAnimation();
			// Set after the base call; the stage overrides then step alpha toward it each frame.
			targetAlpha = 1.0f;
		}

		protected override void StartHideAnimation()
		{
			base.StartHideAnimation();
			targetAlpha = 0.0f;
		}


		/// <summary>
		/// Изменение прозрачности текста.
		/// В тексте символы "FF>" заменяются на текущую прозрачность в шестнадцатеричном виде.
		/// </summary>
		/// <param name="text">Изначальный текст нотификации</param>
		protected string GetFadedText(string text)
		{
			// currentAlpha 0.5 gives (int)127.5 = 127 = "7F", so "<color=#FFFFFFFF>" becomes
			// "<color=#FFFFFF7F>"; every "FF>" in the text is replaced.
			var alpha = ((int)(255.0f * currentAlpha)).ToString("X2");
			return text.Replace("FF>", alpha + ">");
		}

		protected override void OnGUI()
		{
			base.OnGUI();
			TypedNotifyParameters notifyParameters = this.CurrentNotifyParameters;

			if (!Settings.isDisableNotify && CurrentMessage != null && notifyParameters != null && !notifyParameters.isDisable)
			{
				var savedMatrix = GUI.matrix;
				var c = GUI.color;
				c.a = currentAlpha;
				// Alpha is put into GUI.color so DrawTexture fades the background together with
				// the text.
				GUI.color = c;

				var currentMessageImage = GetMessageTexture(CurrentMessage.messageType);

				var screenFactorWidth = UtilityUI.CalcScreenFactor(StandardScreenWidth, Screen.width);
				var screenFactorHeight = UtilityUI.CalcScreenFactor(StandardScreenHeight, Screen.height);

				// Width and height scale separately, so the texture stretches when the screen
				// aspect differs from the standard one.
				var textureWidth = currentMessageImage.width * screenFactorWidth;
				var textureHeight = currentMessageImage.height * screenFactorHeight;

				// Offset 0 centers the texture; -0.5 puts its edge at 0. A 100 px high texture on
				// a 1080 px screen with -0.45 gives y = 980 * 0.05 = 49.
				var messageRect = new Rect()
				{
					x = (Screen.width - textureWidth) * (0.5f + notifyParameters.notifyHorizontalOffset),
					y = (Screen.height - textureHeight) * (0.5f + notifyParameters.notifyVerticalOffset),
					width = textureWidth,
					height = textureHeight
				};

				// Font size uses the smaller factor and padding the larger; with factors 1.5 and
				// 1.2, font 19 becomes (int)22.8 = 22 and left padding 24 becomes 36.
				var minScreenFactor = Math.Min(screenFactorWidth, screenFactorHeight);
				var maxScreenFactor = Math.Max(screenFactorWidth, screenFactorHeight);
				var fontSize = (int)(notifyParameters.fontSize * minScreenFactor);

				var labelStyle = new GUIStyle(GUI.skin.label)
				{
					fontSize = fontSize,
					alignment = TextAnchor.MiddleCenter,
					richText = true,
					fixedWidth = textureWidth,
					fixedHeight = textureHeight,
				};

				var font = GetFont(notifyParameters.fontPath, fontSize);
				if (font != null)
					labelStyle.font = font;

				labelStyle.padding.top = (int)(notifyParameters.textPadding.top * maxScreenFactor);
				labelStyle.padding.bottom = (int)(notifyParameters.textPadding.bottom * maxScreenFactor);
				labelStyle.padding.left = (int)(notifyParameters.textPadding.left * maxScreenFactor);
				labelStyle.padding.right = (int)(notifyParameters.textPadding.right * maxScreenFactor);

				// The label color carries the faded alpha; colors inside rich-text tags are faded
				// by GetFadedText instead.
				labelStyle.normal.textColor = c;

				GUI.DrawTexture(messageRect, currentMessageImage);
				GUI.Label(messageRect, GetFadedText(CurrentMessage.message), labelStyle);

				GUI.matrix = savedMatrix;
			}
		}
	}
}
