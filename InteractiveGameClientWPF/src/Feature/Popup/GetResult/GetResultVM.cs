/*
 * Holds the texts, colour flags, custom sizes and two string results for a two-button question
 * popup. A select command stores the chosen result in Result and then calls OnChooseDone, which
 * the hosting window sets to its Close. Result keeps a null value until one of the commands runs,
 * so closing the popup any other way leaves no choice recorded.
 */
using System;
using System.Windows.Input;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using HelperIO;

namespace InteractiveGameClientWPF.Feature.Popup.GetResult
{
    public class GetResultVM
    {
        // buttons
        private readonly Text buttonLeft;
        private readonly Text buttonRight;
        
        private readonly Text question;

        public Action OnChooseDone { get; set; }

        private readonly string leftResult;
        private readonly string rightResult;
        
        private readonly Text title;

        /// <summary>
        /// Fills all four texts with fixed test strings and keeps the default left and right
        /// results.
        /// </summary>
        public GetResultVM()
            : this(
                Text.GenerateTextFrom("test btn 1", "тестовая кнопка 1", ""),
                Text.GenerateTextFrom("test btn 2", "тестовая кнопка 2", ""),
                Text.GenerateTextFrom("test question", "тестовый вопрос", ""),
                Text.GenerateTextFrom("test title", "тестовое имя окна", ""),
                "left", 
                "right")
        {
        }

        /// <summary>
        /// Starts with a null value, so a reader can tell that no button was chosen yet.
        /// </summary>
        public IPopupResult<string> Result { get; private set; } = new PopupResult<string>(null);

        public GetResultVM(Text buttonLeft, Text buttonRight, Text question, Text title, string leftResult = "left", string rightResult = "right")
        {
            this.buttonLeft = buttonLeft;
            this.buttonRight = buttonRight;
            this.question = question;
            this.title = title;
            this.leftResult = leftResult;
            this.rightResult = rightResult;
        }

        public string ButtonLeft => buttonLeft.Trans;
        public string ButtonRight => buttonRight.Trans;
        public string Question => question.Trans;
        public string PopupTitle => title.Trans;
        
        /// <summary>
        /// Zero means no override, because the window applies a custom size only when it is above
        /// zero.
        /// </summary>
        public int CustomWindowWidth { get; set; } = 0;
        public int CustomWindowHeight { get; set; } = 0;
        
        public bool UseRedLeftButton { get; set; } = false;
        public bool UseRedRightButton { get; set; } = false;
        public bool UseGreenLeftButton { get; set; } = false;
        public bool UseGreenRightButton { get; set; } = false;
        /// <summary>
        /// True only when neither colour flag is set for that side: red false and green false gives
        /// true, and red true gives false.
        /// </summary>
        public bool UseDefaultLeftButton => !UseRedLeftButton && !UseGreenLeftButton;
        public bool UseDefaultRightButton => !UseRedRightButton && !UseGreenRightButton;

        /// <summary>
        /// Exit command 
        /// </summary>
        public static RoutedCommand CmdPopupExit { get; } = new RoutedCommand("Exit", typeof(GetResultVM));
        
        /// <summary>
        /// Each read builds a new command. Result is set before OnChooseDone runs, so the choice is
        /// already stored when the window closes.
        /// </summary>
        public virtual RelayCommand CmdSelectLeft => new RelayCommand(
            o =>
            {
                HelperLog.LogWithConsole("CmdSelectLeft");
                Result = new PopupResult<string>(leftResult);
                OnChooseDone?.Invoke();
                return;
            }
        );
        /// <summary>
        /// Same steps as CmdSelectLeft, but it stores rightResult.
        /// </summary>
        public virtual RelayCommand CmdSelectRight => new RelayCommand(
            o =>
            {
                HelperLog.LogWithConsole("CmdSelectRight");
                Result = new PopupResult<string>(rightResult);
                OnChooseDone?.Invoke();
                return;
            }
        );
    }
}
