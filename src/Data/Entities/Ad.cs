namespace AlveRex.Api.Data.Entities;

public enum AdUnitType { Banner = 0, Interstitial = 1, Native = 2, Rewarded = 3, AppOpen = 4, PreRoll = 5 }
public enum AdTargetApp { Catalog = 0, Player = 1, Both = 2 }
