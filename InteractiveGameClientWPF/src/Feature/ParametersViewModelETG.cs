/*
 * Exposes two ETG enemy limits as string dependency properties and mirrors them into a
 * GameParametersModel saved as settings.txt under the game's install folder. Opening the
 * parameters menu loads the file into the properties. Any later change to either property runs
 * OnChangeParameters, which copies both values into the model, saves it and sends an update
 * command through IGameInfo. The isParametersLoading flag keeps the load step from triggering
 * those saves.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersViewModelETG : GameParametersVM
    {
        // NormalEnemyLimit property
        public static readonly DependencyProperty NormalEnemyLimitProperty =
            DependencyProperty.Register(nameof(NormalEnemyLimit), typeof(string), typeof(ParametersViewModelETG),
                new PropertyMetadata("13", OnPropertyChanged));

        // BossEnemyLimit property
        public static readonly DependencyProperty BossEnemyLimitProperty =
            DependencyProperty.Register(nameof(BossEnemyLimit), typeof(string), typeof(ParametersViewModelETG),
                new PropertyMetadata("2", OnPropertyChanged));

        private readonly IGameInfo gameInfo;
        private readonly GameParametersModel<ParametersModelETG> model = new GameParametersModel<ParametersModelETG>();

        /// <summary>
        /// True only while OnMenuParametersSelected copies loaded values into the properties; those
        /// sets fire OnPropertyChanged, and this flag makes OnChangeParameters return instead of
        /// saving half-applied values.
        /// </summary>
        private bool isParametersLoading;

        public ParametersViewModelETG(IGameInfo info) : base(GameNames.etg.ToString())
        {
            gameInfo = info;
        }

        /// <summary>
        /// The lambda reads model.Parameters on each call, so it returns whatever object the last
        /// load left there.
        /// </summary>
        public override Func<GameParametersBase> FactoryModParameters => () => model.Parameters;

        public string ParameterPlayersText => Lang.Instance.PlayersTextParameterMinecraft.Trans;

        public string ParametersHotkeysBlockDescription =>
            Lang.Instance.ParametersHotkeysBlockDescription.Trans;

        public string ParametersHotkeyUnsealDoors =>
            Lang.Instance.HotkeyUnsealDoorsETG.Trans;
        /////////////////////////////////////////////////////////////
        /// Parameters
        protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this static callback when either property's effective value changes; the
            // pattern match recovers the instance that changed.
            if (depObj is ParametersViewModelETG model) model.OnChangeParameters();
        }

        public string NormalEnemyLimit
        {
            // The getter filters too, so a value stored directly through SetValue still passes
            // through SafeGetNaturalNumber before bindings or OnChangeParameters read it.
            get => NaturalNumberConverter.SafeGetNaturalNumber((string)GetValue(NormalEnemyLimitProperty));
            set
            {
                var numberString =
                    NaturalNumberConverter.SafeGetNaturalNumber(value); // Filter that user can't put another text
                SetValue(NormalEnemyLimitProperty, numberString);
            }
        }

        public string ParameterNormalEnemyLimitText => Lang.Instance.NormalEnemyLimitTextParameterETG.Trans;

        public string BossEnemyLimit
        {
            get => NaturalNumberConverter.SafeGetNaturalNumber((string)GetValue(BossEnemyLimitProperty));
            set
            {
                var numberString =
                    NaturalNumberConverter.SafeGetNaturalNumber(value); // Filter that user can't put another text
                SetValue(BossEnemyLimitProperty, numberString);
            }
        }

        public string ParameterBossEnemyLimitText => Lang.Instance.BossEnemyLimitTextParameterETG.Trans;
        ////
        /// Parameters
        /////////////////////////////////////////////////////////////

        private string GetSettingPath()
        {
            // The file sits in a MireZa_InteractiveModData folder under the install path from the
            // game's common settings, not in the local settings folder.
            var settingsFilePath = Path.Combine(gameInfo.GetCommonGameSettings().InstallPath,
                "MireZa_InteractiveModData", "settings.txt");

            return settingsFilePath;
        }

        public void OnChangeParameters()
        {
            if (isParametersLoading)
                return;

            if (model.Parameters != null)
            {
                // The string limits are parsed to int here, with 0 passed as SafeConvertToInt's
                // second argument.
                model.Parameters.NormalEnemyLimit = Tools.SafeConvertToInt(NormalEnemyLimit, 0);
                model.Parameters.BossEnemyLimit = Tools.SafeConvertToInt(BossEnemyLimit, 0);
            }

            model.SaveParameters(GetSettingPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }

        public override void OnMenuParametersSelected()
        {
            isParametersLoading = true;

            model.LoadParameters(GetSettingPath());
            if (model.Parameters != null)
            {
                // Ints from the file are turned back into strings, and each assignment goes
                // through the filtering setter.
                NormalEnemyLimit = model.Parameters.NormalEnemyLimit.ToString();
                BossEnemyLimit = model.Parameters.BossEnemyLimit.ToString();
            }

            isParametersLoading = false;
        }
    }
}
