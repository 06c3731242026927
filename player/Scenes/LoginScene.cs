namespace Musync.Player
{
    public static partial class Scenes
    {
        // Build index 0: the login canvas (hidden by its Start), the tutorial and the login music, and the callback
        // object that Awake keeps through the whole game as "callBackObject".
        static void LoginScene()
        {
            var login = Build.Add<LoginSceneScript>("LoginSceneScript");
            login.beginnerScript = Build.Fill(Build.Add<BeginnerScript>("BeginnerScript"), "pages", 3);
            login.beginnerBgmScript = Build.Fill(Build.Add<BeginnerBgmScript>("BeginnerBgmScript"));
            Build.Fill(login);
            Build.Add<MsdkObjectScript>("MsdkObject");
        }
    }
}
