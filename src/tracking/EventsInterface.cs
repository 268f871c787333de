/*
 * Base for tracking channels. Each event method is named after an ID value, takes a JSONClass and
 * by default forwards to the abstract CustomEvent; a channel overrides a method to add its own
 * work. Tracking finds these methods by reflection using the ID name, so a method's name and
 * single JSONClass parameter must match for its event to be delivered.
 */
using SimpleJSON;

namespace tracking
{
    public abstract class EventsInterface
    {
        // impl methods
        protected abstract void CustomEvent(ID id, JSONClass parameters);

        //event methods
        protected virtual void GameStart(JSONClass parameters) { CustomEvent(ID.GameStart, parameters); }

        protected virtual void GameResume(JSONClass parameters) { CustomEvent(ID.GameResume, parameters); }
        protected virtual void GamePause(JSONClass parameters) { CustomEvent(ID.GamePause, parameters); }
        protected virtual void GameEnd(JSONClass parameters) { CustomEvent(ID.GameEnd, parameters); }
        protected virtual void CustomTest(JSONClass parameters) { CustomEvent(ID.CustomTest, parameters); }
        protected virtual void LoginSuccess(JSONClass parameters) { CustomEvent(ID.LoginSuccess, parameters); }
        protected virtual void TrackedButton(JSONClass parameters) { CustomEvent(ID.TrackedButton, parameters); }
        protected virtual void MissionUnlock(JSONClass parameters) { CustomEvent(ID.MissionUnlock, parameters); }
        protected virtual void MissionPlayed(JSONClass parameters) { CustomEvent(ID.MissionPlayed, parameters); }
        protected virtual void ShowPage(JSONClass parameters) { CustomEvent(ID.ShowPage, parameters); }
        protected virtual void CoinSpent(JSONClass parameters) { CustomEvent(ID.CoinSpent, parameters); }
        protected virtual void PurchaseSuccess(JSONClass parameters) { CustomEvent(ID.PurchaseSuccess, parameters); }
    }
}
