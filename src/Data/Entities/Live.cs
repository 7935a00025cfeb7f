namespace AlveRex.Api.Data.Entities;

public enum MatchStatus { Upcoming = 0, Live = 1, Finished = 2 }
