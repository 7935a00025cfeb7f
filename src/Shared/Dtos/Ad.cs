/*
 * Ad transfer records. Each ad type has a read record carrying its Id and an upsert record with
 * the same fields minus Id for create and update requests. ActiveAdsDto bundles all four lists in
 * one response.
 */
namespace AlveRex.Shared.Dtos;

public record AdNetworkDto(int Id, string Name, bool IsActive, int Priority);
public record AdNetworkUpsertDto(string Name, bool IsActive, int Priority);
public record AdUnitDto(int Id, int AdNetworkId, string Type, string AdUnitIdOrCode, string? Placement, string TargetApp, bool IsActive);
public record AdUnitUpsertDto(int AdNetworkId, string Type, string AdUnitIdOrCode, string? Placement, string TargetApp, bool IsActive);
public record DirectAdDto(int Id, string ImageUrl, string? TargetUrl, DateTime StartDate, DateTime EndDate, string? Placement, string TargetApp, bool IsActive);
public record DirectAdUpsertDto(string ImageUrl, string? TargetUrl, DateTime StartDate, DateTime EndDate, string? Placement, string TargetApp, bool IsActive);
/// <summary>
/// AdUnitId is nullable, so a trigger rule need not name an ad unit.
/// </summary>
public record AdTriggerRuleDto(int Id, string TriggerType, int ClickThreshold, int? AdUnitId, string TargetApp, bool IsActive);
public record AdTriggerRuleUpsertDto(string TriggerType, int ClickThreshold, int? AdUnitId, string TargetApp, bool IsActive);
public record ActiveAdsDto(List<AdNetworkDto> Networks, List<AdUnitDto> Units, List<DirectAdDto> DirectAds, List<AdTriggerRuleDto> TriggerRules);
