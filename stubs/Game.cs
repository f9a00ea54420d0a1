// Stand-in for the game's own types that the plug-in reads and patches. The methods that the patches target are
// public and NoInlining, with the parameter names that the patches bind; a host raises the game's events by calling them.
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

public enum ItemType
{
    None,
    Orange,
    Banana,
    Bomb,
    Gun,
    Milk,
    Taco,
    Burger,
    GiantBurger,
    Corn,
    GoldenCorn
}

public enum PlayerMatchResolution
{
    None,
    Completed,
    Eliminated
}

public class PlayerMovement : NetworkBehaviour
{
    /// <summary>Stand-in only: set by a knockout; the host clears it at the next hole.</summary>
    public bool IsKnockedOut { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLocalPlayerWillApplyItemHitPhysics(ItemType itemType, float distance, Vector3 incomingVelocityChange)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLocalPlayerWillApplyGolfSwingHitPhysics(float power, Vector3 incomingVelocityChange)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLocalPlayerWillApplySwingProjectileHitPhysics(Vector3 incomingVelocityChange)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLocalPlayerWillApplyDiveHitPhysics(Vector3 appliedVelocity)
    {
    }

    /// <summary>A knockout is new unless the player is already knocked out.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryKnockOut(float distance, out bool isNewKnockout)
    {
        isNewKnockout = !IsKnockedOut;
        IsKnockedOut = true;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RpcInformKnockedOutOtherPlayer()
    {
    }
}

public class PlayerInventory : NetworkBehaviour
{
    /// <summary>Stand-in only: the item in hand, set by the host.</summary>
    public ItemType EquippedItem { get; set; }

    /// <summary>Uses the equipped item and empties the slot; false when nothing is equipped.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryUseItem()
    {
        if (EquippedItem == ItemType.None)
        {
            return false;
        }

        EquippedItem = ItemType.None;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemType GetEffectivelyEquippedItem(bool ignoreUsing)
    {
        return EquippedItem;
    }
}

public class GolfBall
{
    public bool isInHole;
}

public class PlayerGolfer : NetworkBehaviour
{
    public PlayerMatchResolution MatchResolution { get; set; }

    public GolfBall OwnBall { get; set; }
}

public static class CourseManager
{
    public static int CurrentHoleCourseIndex { get; set; }
}

public class HoleProgressBarUi : MonoBehaviour
{
    private int displayedStrokes;

    public static HoleProgressBarUi Instance { get; private set; }

    /// <summary>Stand-in only: the host counts the strokes shown on the bar.</summary>
    public int Strokes
    {
        get => displayedStrokes;
        set => displayedStrokes = value;
    }

    private void Awake()
    {
        Instance = this;
    }
}
