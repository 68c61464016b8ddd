/// @brief    Who the player races against: the opponent's profile and the file of the replay to race.
public class OpponentDetails {
    public Profile profile;
    public string replayFilePath;
    /// @brief    The replay once a race loaded it; a restart races it again (its file may be gone by then).
    public Replay replay;

    public string name {
        get { return profile.name; }
    }

    public OpponentDetails(Profile profile, string replayFilePath) {
        this.profile = profile;
        this.replayFilePath = replayFilePath;
    }
}
