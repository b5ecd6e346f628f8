// Stand-in for the Google Play services Java bindings (Com.Google.Android.Gms.Common.Api and
// Com.Google.Android.Gms.Games.Stats): only the types that the interfaces in src/Com name. Nothing in
// the game calls them, and there is no Java VM here.
namespace Com.Google.Android.Gms.Common.Api {
    public class PendingResult<R> { }
    public class GoogleApiClient { }
    public class Status { }
}

namespace Com.Google.Android.Gms.Games.Stats {
    public class PlayerStats { }
    public class Stats_LoadPlayerStatsResultObject { }
}
