/*
 * Shared base for each game's parameter view model. It derives from DependencyObject so subclasses
 * can register dependency properties, and it builds the alert sub-view-model and stores the game
 * name at construction. It also provides the local settings folder and a logged way to create that
 * folder.
 */
using HelperIO;
using System;
using System.IO;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
	public class GameParametersVM : DependencyObject
	{
		public static string GetLocalSettingsFolder()
		{
			return HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, HelperUpdater.NameModParametersFolder);
		}

		public static void CreateLocalDirectoryIfNoExist(string errorLogGameName)
		{
			// Any exception from creating the folder is logged with the game name and not
			// rethrown, so the caller goes on to its save step.
			try
			{
				HelperUpdater.CreateDirectory(GetLocalSettingsFolder(), HelperLog.Log);
			}
			catch (Exception err)
			{
				HelperLog.LogWithConsole(string.Format("{0} parameters error: {1}", errorLogGameName, err));
			}
		}

		public GameParametersVM(string name)
		{
			AlertParametersViewModel = new AlertParametersVM(name);
			GameName = name;
		}

		public AlertParametersVM AlertParametersViewModel { get; protected set; }

		public virtual bool HideModParameters { get; set; }


		public virtual string ParametersDescription => HelperUI.Lang.Instance.ModParametersDescription.Trans;

		public virtual string ParametersBlockDescription => HelperUI.Lang.Instance.MenuBlockParameters.Trans;
		public virtual string AlertsBlockDescription => HelperUI.Lang.Instance.MenuBlockAlerts.Trans;

		public string GameName { get; }

		/// <summary>
		/// The default factory logs a warning and returns null; subclasses that own a model
		/// override it to return that model's Parameters.
		/// </summary>
		public virtual Func<GameParametersBase> FactoryModParameters =>
			() =>
			{
				HelperLog.LogWithConsole("Warning FactoryModParameters for " + GameName + " is null by default");
				return null;
			};


		public virtual void OnMenuParametersSelected()
		{
		}

		public virtual void OnMenuParametersSelectedAfterLoading()
		{
		}

		// Local file
		protected virtual string GetParametersPath()
		{
			// For GameName "minecraft" this gives "<local settings
			// folder>/minecraft_parameters.json".
			var parameterFilePath = Path.Combine(GetLocalSettingsFolder(), GameName + "_parameters.json");
			return parameterFilePath;
		}
	}
}
