// Namespaces that some scripts import and use nothing from: they only need to exist.
namespace BMSLib.Unity { internal static class Placeholder { } }
namespace BMSLib.SongPlayer { internal static class Placeholder { } }
namespace Kampai.Util { internal static class Placeholder { } }
namespace StaySteadyLib { internal static class Placeholder { } }
