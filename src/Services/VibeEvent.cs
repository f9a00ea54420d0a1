namespace VibingBattleGolf.Services;

/// <summary>Game events that can trigger a vibe; each has its <see cref="Config.EventConfig"/> in ModConfig.</summary>
internal enum VibeEvent
{
    /// <summary>
    /// A value added here also needs a case in VibeController.GetEventConfig, which otherwise
    /// returns null for it.
    /// </summary>
    ItemHit,
    BallHit,
    SwingProjectileHit,
    DiveHit,
    Knockout,
    Scored,
    HoleInOne,
    ItemUsed,
    Eliminated,
    EnemyKill,
    TestPing
}
