/*
 * Stores the Hades events power choice and exposes it through a string dependency property, with
 * PowersList supplying the choices. Loading the menu reads the JSON file into the property under a
 * suppressing flag. Later changes copy the string into the model, ensure the game's local folder
 * exists and save the file, without sending any command to the game.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature.Pages.Settings;
using InteractiveGameClientWPF.HelperUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature;

public class ParametersModelHades : GameParametersBase
{
    public string EventsPower { get; set; } = ComboBoxDifficultyConverterNatural.DefaultDifficultyValue;
}

public class ParametersViewModelHades() : GameParametersVM(GameNames.hades.ToString())
{
    private bool isParametersLoading;
    private readonly GameParametersModel<ParametersModelHades> model = new();
    /// <summary>
    /// Each call returns the model's current Parameters object, so a holder of the delegate sees
    /// values set after the delegate was taken.
    /// </summary>
    public override Func<GameParametersBase> FactoryModParameters { get => () => model.Parameters; }

    public string ParameterEventsPowerText => Lang.Instance.EventsPowerTextParameterHades.Trans;

    protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
        if (depObj is ParametersViewModelHades vm)
        {
            vm.OnChangeParameters();
        }
    }

    public static readonly DependencyProperty EventsPowerProperty =
        DependencyProperty.Register("EventsPower", typeof(string), typeof(ParametersViewModelHades),
            new PropertyMetadata(ComboBoxDifficultyConverterNatural.DefaultDifficultyText, OnPropertyChanged));

    public string EventsPower
    {
        get => (string)GetValue(EventsPowerProperty);
        set => SetValue(EventsPowerProperty, value);
    }

    public static List<string> PowersList => ComboBoxDifficultyConverterNatural.DifficultiesList;

    private string GetSettingPath()
    {
        return Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
    }

    public void OnChangeParameters()
    {
        if (!isParametersLoading)
        {
            if (model.Parameters != null)
            {
                model.Parameters.EventsPower = EventsPower;
            }

            CreateLocalDirectoryIfNoExist(GameName);
            model.SaveParameters(GetSettingPath());
        }
    }

    public override void OnMenuParametersSelected()
    {
        // Keeps the EventsPower assignment below from triggering a save of the value that was just
        // read.
        isParametersLoading = true;

        model.LoadParameters(GetSettingPath());

        if (model.Parameters != null)
        {
            EventsPower = model.Parameters.EventsPower;
        }

        isParametersLoading = false;
    }
}
