/*
 * Stores the Green Hell players option and exposes it to WPF through a dependency property.
 * Opening the parameters menu loads the JSON file and copies its value into the property, while a
 * flag keeps the change callback idle. After that, each change writes the value into the model,
 * saves the file and sends an update command to the game.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature.Pages.Settings;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature;

public class ParametersModelGreenHell : GameParametersBase
{
    [JsonProperty("isAllPlayers")]
    public bool IsAllPlayers { get; set; } = defaultIsAllPlayers;

    /// <summary>
    /// This is read when the dependency property is registered. Changing it later alters the
    /// default of new model instances but not the property's registered default.
    /// </summary>
    public static bool defaultIsAllPlayers = true;
}

public class ParametersViewModelGreenHell(IGameInfo info) : GameParametersVM(GameNames.greenhell.ToString())
{
    private readonly IGameInfo gameInfo = info;
    private bool isParametersLoading;
    private readonly GameParametersModel<ParametersModelGreenHell> model = new();
    public override Func<GameParametersBase> FactoryModParameters { get => () => model.Parameters; }

    public string ParameterPlayersText => Lang.Instance.PlayersTextParameterGreenHell.Trans;

    protected static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
        if (depObj is ParametersViewModelGreenHell vm)
        {
            vm.OnChangeParameters();
        }
    }

    public static readonly DependencyProperty IsAllPlayersProperty =
        DependencyProperty.Register("IsAllPlayers", typeof(bool), typeof(ParametersViewModelGreenHell),
            new PropertyMetadata(ParametersModelGreenHell.defaultIsAllPlayers, OnPropertyChanged));

    public bool IsAllPlayers
    {
        get => (bool)GetValue(IsAllPlayersProperty);
        set => SetValue(IsAllPlayersProperty, value);
    }

    public void OnChangeParameters()
    {
        if (!isParametersLoading)
        {
            // When nothing has been loaded, Parameters is null, and the save and the game update
            // still run.
            if(model.Parameters != null)
            {
                model.Parameters.IsAllPlayers = IsAllPlayers;
            }
            
            model.SaveParameters(GetSettingPath());
            model.SendCommandUpdateParametersInGame(gameInfo);
        }
    }

    private string GetSettingPath()
    {
        return Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
    }

    public override void OnMenuParametersSelected()
    {
        // Set around loading so that assigning IsAllPlayers below does not save and resend the
        // value that was just read.
        isParametersLoading = true;

        model.LoadParameters(GetSettingPath());

        if (model.Parameters != null)
        {
            IsAllPlayers = model.Parameters.IsAllPlayers;
        }

        isParametersLoading = false;
    }
}
