/*
 * Shows queued error messages in a popup, one at a time, with a counter and Next and Ignore All
 * buttons. Errors enter through GenerateError, which runs on the dispatcher thread. It stores the
 * message in the model, renders the current error into the window's error text block and shows the
 * popup. The commands move through or clear the model and re-render, so the counter, the Next
 * button and the text always come from the model's current index and count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Utility;
using static HelperIO.HelperLog;
using Tools = InteractiveGameClientWPF.HelperUI.Tools;

namespace InteractiveGameClientWPF.Feature
{
	public class ErrorVM : DependencyObject
	{
		public static readonly DependencyProperty ShowUIProperty =
			DependencyProperty.Register("ShowUI", typeof(bool), typeof(ErrorVM), new PropertyMetadata(false));

		public static readonly DependencyProperty IsEnabledNextBtnProperty =
			DependencyProperty.Register("IsEnabledNextBtn", typeof(bool), typeof(ErrorVM), new PropertyMetadata(false));

		/// <summary>
		/// The property is registered under the name "NumberDescription", so bindings use that
		/// name, which matches the wrapper property further down.
		/// </summary>
		public static readonly DependencyProperty RightCornerDescriptionProperty =
			DependencyProperty.Register("NumberDescription", typeof(string), typeof(ErrorVM), new PropertyMetadata(string.Empty));

		private readonly ErrorModel model = new ErrorModel();

		public ErrorVM()
		{
			LogConsole("ErrorViewModel");
		}

		public RelayCommand CmdTestError
		{
			get
			{
				// Each read of the property builds a new command; the appended number is in
				// 0..1080 and only varies the test text.
				return new RelayCommand(o =>
				{
					LogConsole("ErrorViewModel CmdTestError");
					GenerateError("test error msg" + new Random(
						RandomUtility.GenerateSeed()).Next(1081));
				});
			}
		}

		private class LinkMsg
		{
			public string prefix;
			public string text;
			public string postfix;
		}

		public RelayCommand CmdNextError
		{
			get
			{
				return new RelayCommand(o =>
				{
					LogConsole("ErrorViewModel CmdNextError");
					model.Next();
					SetTextToElementWithURL(model.GetCurrentError());
					RecalcNumDescription();
				});
			}
		}

		public RelayCommand CmdIgnoreAll
		{
			get
			{
				return new RelayCommand(o =>
				{
					LogConsole("ErrorViewModel CmdIgnoreAll");
					model.ClearErrors();
					// The current error is rendered again after clearing, so whatever the empty
					// model returns replaces the old text before the popup hides.
					SetTextToElementWithURL(model.GetCurrentError());
					ShowUI = false;
				});
			}
		}

		private void OpenHyperlink(object sender, RequestNavigateEventArgs e)
		{
			Tools.SafeOpenUrl(e?.Uri?.ToString(), true);
		}

		private LinkMsg ParseLink(string msg, string urlTag)
		{
			var regex = new System.Text.RegularExpressions.Regex(
						$"(.*)<{urlTag}>(.*)</{urlTag}>(.*)");

			var match = regex.Match(msg).Groups;

			if (match.Count == 4)
			{
				return new LinkMsg
				{
					prefix = match[1].Value,
					text = match[2].Value,
					postfix = match[3].Value
				};
			}
			// Otherwise the whole message is kept as plain prefix text with no link.
			return new LinkMsg
			{
				prefix = msg,
				text = string.Empty,
				postfix = string.Empty
			};
		}

		private void SetTextToElementWithURL(string msg)
		{
			TextBlock textBlock = HookHotReload.window.ErrorTextBlock;

			try
			{
				// When both tags appear, extension_url wins and the link points to the Twitch
				// extension URL; for custom_url the link text itself becomes the target.
				bool extensionURL = msg.Contains("<extension_url>");
				bool custonURL = msg.Contains("<custom_url>");

				if (extensionURL || custonURL)
				{
					LinkMsg linkMsg = ParseLink(msg, extensionURL ? "extension_url" : "custom_url");

					textBlock.Inlines.Clear();
					textBlock.Inlines.Add(linkMsg.prefix);

					Hyperlink hyperlink = new Hyperlink
					{
						NavigateUri = new Uri(extensionURL ? TwitchService.TwitchExtensionURL : linkMsg.text)
					};

					hyperlink.Inlines.Add(linkMsg.text);
					hyperlink.RequestNavigate += OpenHyperlink;

					textBlock.Inlines.Add(hyperlink);
					textBlock.Inlines.Add(linkMsg.postfix);
				}
				else
				{
					textBlock.Inlines.Clear();
					textBlock.Inlines.Add(msg);
				}
			}
			catch (Exception exc)
			{
				// Any failure, such as link text that is not a valid Uri, falls back to showing
				// the raw message unformatted.
				LogWithConsole($"Process 'fancy error' message error: {exc}");
				textBlock.Inlines.Clear();
				textBlock.Inlines.Add(msg);
			}
		}

		public void GenerateError(string msg)
		{
			// 确保在 UI 线程中执行
			Dispatcher.InvokeAsync(() =>
			{
				LogConsole("ErrorViewModel GenerateError: \n" + msg);
				model.AddError(msg);
				SetTextToElementWithURL(model.GetCurrentError());
				ShowUI = true;

				RecalcNumDescription();
			});
		}

		private void RecalcNumDescription()
		{
			string wordOf = Lang.Instance.LangWordOf.Trans;
			// For example, index 2 of count 5 shows "2 <of> 5" and keeps Next enabled; at index 5
			// of 5 Next turns off.
			int currentIndex = model.GetCurrentIndex();
			int count = model.GetCount();
			NumberDescription = $"{currentIndex} {wordOf} {count}";
			IsEnabledNextBtn = currentIndex < count;
		}

		public bool ShowUI
		{
			get { return (bool)GetValue(ShowUIProperty); }
			set { SetValue(ShowUIProperty, value); }
		}

		public bool IsEnabledNextBtn
		{
			get { return (bool)GetValue(IsEnabledNextBtnProperty); }
			set { SetValue(IsEnabledNextBtnProperty, value); }
		}

		public string NumberDescription
		{
			get { return (string)GetValue(RightCornerDescriptionProperty); }
			set { SetValue(RightCornerDescriptionProperty, value); }
		}

		public string BtnIgnoreAll => Lang.Instance.BtnErrorIgnore.Trans;
		public string BtnNext => Lang.Instance.BtnErrorNext.Trans;
	}
}
