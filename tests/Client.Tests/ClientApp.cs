using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using Backend;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    /// <summary>
    /// The client's model layer as MainWindow's ComplexVM builds it, in this test's folder as the
    /// app folder: the common settings, the game models of ComplexVM's generators, each
    /// registered as SettingsComplexVM's constructor does and served by it as ICommonInfo. The two
    /// view models' constructors also build WPF views Mono lacks, so they are made without them and
    /// given what those constructors set. The backend is the stand-in, set by the client's setting.
    /// </summary>
    public static class ClientApp
    {
        public const string MetricId = "metric-1";
        public static BackendServer Backend { get; private set; }
        public static ComplexVM Complex { get; private set; }
        public static Dictionary<GameNames, GameSettingsModel> Models { get; private set; }

        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static readonly object locker = new object();

        /// <summary>
        /// Builds the app once, from the tests' constructors. Mono can't load HelperUI.Tools (its
        /// static image fields are WPF types) but inlines its constant Error text, which Lang's
        /// loading reads: the texts load when this runs first, outside a type initializer.
        /// </summary>
        public static void Start()
        {
            lock (locker)
            {
                if (Backend != null)
                    return;
                _ = Tools.Error;
                _ = Lang.Instance;
                // The app folder as a first start finds it: no settings, no games of other runs.
                foreach (string folder in new[] { HelperUpdater.NameSettingsFolder, "games" })
                    if (Directory.Exists(HelperUpdater.GetAppPath(folder)))
                        Directory.Delete(HelperUpdater.GetAppPath(folder), true);
                // The release's marker that switches the metrics on, with their id.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(HelperUpdater.GetAppPath(HelperUpdater.ThirdPartyToolsFolderName)).FullName, ".custom_metric"), MetricId);
                Backend = new BackendServer();
                Build();
            }
        }

        private static void Build()
        {
            HerokuHelper.CustomServerUrl = Backend.Url;
            HerokuHelper.InitUrl();

            Complex = (ComplexVM)FormatterServices.GetUninitializedObject(typeof(ComplexVM));
            typeof(DependencyObject).GetConstructor(Type.EmptyTypes).Invoke(Complex, null);
            AppSettingsProvider.GetInstance().RegisterComplexVM(Complex);
            var commonSettings = new CommonSettingsVM();
            Set(Complex, "modDataStorage", new ModDataFileStorage());
            Set(Complex, "userProfilePath", AppDomain.CurrentDomain.BaseDirectory);
            // GenerateGameModels also makes the modes game, whose mode list holds WPF images Mono
            // can't load: the models are made by its generator methods, the others' way.
            Models = new Dictionary<GameNames, GameSettingsModel>();
            foreach (var generator in typeof(ComplexVM).GetMethods(Any).Where(m => m.Name.StartsWith("Generate") && m.GetParameters().Length == 0
                && typeof(GameSettingsModel).IsAssignableFrom(m.ReturnType) && m.Name != "GenerateModel_GTA5_Modes"))
            {
                var model = (GameSettingsModel)generator.Invoke(Complex, null);
                // As GameSettingsVersionListVM's constructor does: selecting the loaded version
                // picks that version's sender.
                if (model is GameSettingsModelVersionList versioned)
                    versioned.SelectVersion(versioned.SelectedModVersion.VersionId);
                Models.Add(model.NameEnum, model);
            }
            Set(Complex, "gameModels", Models);

            var settings = (SettingsComplexVM)FormatterServices.GetUninitializedObject(typeof(SettingsComplexVM));
            Set(settings, "commonVM", commonSettings);
            Set(settings, "games", Models);
            foreach (var pair in Models)
                GameInfoProvider.GetInstance().RegisterGameInfo(pair.Key, pair.Value);
            Complex.SettingsVM = settings;
        }

        /// <summary>
        /// Starts a sender's room with the loop WebSocketManager.StartServer runs on its thread;
        /// StartServer itself first cancels the old token through HelperUI.Tools, whose image
        /// fields Mono can't load. Once the room runs, the senders' StartSender(false) keeps it.
        /// Cancelling the token closes it.
        /// </summary>
        public static CancellationTokenSource StartRoom(WebSocketManager manager)
        {
            var token = new CancellationTokenSource();
            MethodInfo loop = typeof(WebSocketManager).GetMethod("ThreadStartServer", Any);
            new Thread(() => loop.Invoke(manager, new object[] { token.Token })) { IsBackground = true }.Start();
            var watch = Stopwatch.StartNew();
            while (Get<ChaosWebSocketServer>(manager, "server")?.IsStarted() != true && watch.Elapsed.TotalSeconds < 10)
                Thread.Sleep(20);
            return token;
        }

        public static void Set(object target, string field, object value) => target.GetType().GetField(field, Any).SetValue(target, value);

        public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, Any).GetValue(target);
    }
}
