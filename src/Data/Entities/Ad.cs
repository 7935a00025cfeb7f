/*
 * Data shapes for ad configuration: ad networks, the units they serve, directly hosted image ads
 * with a date window, and trigger rules, each with an active flag and, except networks, a target
 * app.
 */
namespace AlveRex.Api.Data.Entities;

/// <summary>
/// Members have explicit numbers, so each keeps its integer value if the list is reordered or
/// extended.
/// </summary>
public enum AdUnitType { Banner = 0, Interstitial = 1, Native = 2, Rewarded = 3, AppOpen = 4, PreRoll = 5 }
public enum AdTargetApp { Catalog = 0, Player = 1, Both = 2 }

public class AdNetwork
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public bool IsActive { get; set; }
    public int Priority { get; set; }
}

public class AdUnit
{
    public int Id { get; set; }
    public int AdNetworkId { get; set; }
    public AdUnitType Type { get; set; }
    public string AdUnitIdOrCode { get; set; } = "";
    public string? Placement { get; set; }
    public AdTargetApp TargetApp { get; set; }
    public bool IsActive { get; set; }
}

public class DirectAd
{
    public int Id { get; set; }
    public string ImageUrl { get; set; } = "";
    public string? TargetUrl { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string? Placement { get; set; }
    public AdTargetApp TargetApp { get; set; }
    public bool IsActive { get; set; }
}

public class AdTriggerRule
{
    public int Id { get; set; }
    public string TriggerType { get; set; } = "";
    public int ClickThreshold { get; set; }
    /// <summary>
    /// Nullable, so a rule can exist without pointing at an ad unit.
    /// </summary>
    public int? AdUnitId { get; set; }
    public AdTargetApp TargetApp { get; set; }
    public bool IsActive { get; set; }
}
