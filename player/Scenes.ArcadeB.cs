// The arcade modes on the beat notes whose managers are OffBeatManager, DontStopManager and ChallengeManager:
// "StageOffBeat", "StageDontStop" and "StageChallenge". Their lobbies and the shared arcade mode scene
// (ArcadeModeScene: the block scene with the beat notes, HP bars, popups and block data) are in Scenes.ArcadeA.cs.
public static partial class Scenes
{
    [Scene("StageOffBeat")]
    static void OffBeatScene()
    {
        ArcadeModeScene(typeof(OffBeatManager), typeof(OffBeatBlockManager), typeof(OffBeatSoundManager));
    }

    [Scene("StageDontStop")]
    static void DontStopScene()
    {
        ArcadeModeScene(typeof(DontStopManager), typeof(DontStopBlockManager), typeof(DontStopSoundManager));
    }

    [Scene("StageChallenge")]
    static void ChallengeScene()
    {
        ArcadeModeScene(typeof(ChallengeManager), typeof(ChallengeBlockManager), typeof(ChallengeSoundManager));
    }
}
