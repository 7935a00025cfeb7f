namespace AlveRex.Api.Data.Entities;

public enum WatchContentType { Movie = 0, Episode = 1 }
public enum PlayContentType { Channel = 0, Movie = 1, Episode = 2 }
