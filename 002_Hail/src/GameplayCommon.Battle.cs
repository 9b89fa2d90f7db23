public partial class GameplayCommon {
    /// <summary>AgentData.AgentType values; a spell (4) is neither targeted nor pushed.</summary>
    public static class AgentTypes {
        public const int SPELL = 4;
    }
}
