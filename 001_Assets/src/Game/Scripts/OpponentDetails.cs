/// @brief    Who the player races against: the opponent's profile and the file of the replay to race.
public class OpponentDetails {
    public Profile profile;
    public string replayFilePath;

    public string name {
        get { return profile.name; }
    }

    public OpponentDetails(Profile profile, string replayFilePath) {
        this.profile = profile;
        this.replayFilePath = replayFilePath;
    }
}
