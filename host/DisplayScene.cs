// The display window's first scene ("--role display"), as its scene file would hold it: the IPC
// object with EvtalixLKG, the app set-up (remote config, dispatcher, analytics), "DMA Canvas" with the
// loading screen, and the hologram camera.
// The characters' scenes are loaded into it additively when the 2D window asks.
using MireVio;
using MireVio.DualMonitorApplication;
using ReadyPlayerMe;
using StandIn;

namespace Host
{
    public static class DisplayScene
    {
        public const string Name = "EvtalixLKG";

        public static void Register() => Scenes.Register(Name, BuildScene);

        static void BuildScene()
        {
            var dma = Build.Node("DMA");
            dma.Add<InterProcessCommunicator>();
            dma.Add<EvtalixLKG>(new { display = DualMonitorApplicationDisplay.MireVio });
            Build.Node("App").Add<AppSetup>();
            var loading = Build.Node("Loading", Build.Node("DMA Canvas"));
            loading.Add<LoadingManager>();
            Build.Text("Text", Build.Node("Loading Screen", loading, active: false), "Loading");
            Build.Node("Hologram Camera").Add<HologramCamera>();
        }
    }
}
