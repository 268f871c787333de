/*
 * Enumerates tracked event IDs and tracking channels; the underscore members mark the ends of each
 * range.
 */
namespace tracking {
    public enum ID {
        _Start,

        GameStart,
        GameResume,
        GamePause,
        GameEnd,

        CustomTest,
        LoginSuccess,
        TrackedButton,
        MissionUnlock,
        MissionPlayed,
        ShowPage,
        CoinSpent,
        PurchaseSuccess,

        _End,
    }

    public enum Channel {
        TalkingData,
        MTA,

        _END,
        _Count,
    }
}
