/*
 * Maps the application's entities to tables through Entity Framework Core: each DbSet property
 * exposes one entity table, and OnModelCreating adds mappings that convention alone doesn't set
 * up. Program.cs registers it and applies its migrations at startup before any admin seeding.
 */
using AlveRex.Api.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Data;

public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
{
    public DbSet<Channel> Channels => Set<Channel>();
    public DbSet<ChannelSource> ChannelSources => Set<ChannelSource>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Match> Matches => Set<Match>();
    public DbSet<Movie> Movies => Set<Movie>();
    public DbSet<MovieSource> MovieSources => Set<MovieSource>();
    public DbSet<Series> Series => Set<Series>();
    public DbSet<Episode> Episodes => Set<Episode>();
    public DbSet<EpisodeSource> EpisodeSources => Set<EpisodeSource>();
    public DbSet<Screen> Screens => Set<Screen>();
    public DbSet<Section> Sections => Set<Section>();
    public DbSet<SourceReport> SourceReports => Set<SourceReport>();
    public DbSet<PlayToken> PlayTokens => Set<PlayToken>();
    public DbSet<WatchProgress> WatchProgresses => Set<WatchProgress>();
    public DbSet<ViewLog> ViewLogs => Set<ViewLog>();
    public DbSet<AppSetting> AppSettings => Set<AppSetting>();
    public DbSet<AuditLog> AuditLogs => Set<AuditLog>();
    public DbSet<NotificationLog> NotificationLogs => Set<NotificationLog>();
    public DbSet<AdNetwork> AdNetworks => Set<AdNetwork>();
    public DbSet<AdUnit> AdUnits => Set<AdUnit>();
    public DbSet<DirectAd> DirectAds => Set<DirectAd>();
    public DbSet<AdTriggerRule> AdTriggerRules => Set<AdTriggerRule>();
    public DbSet<AdminUser> AdminUsers => Set<AdminUser>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        // Stores each source's Playback object as owned columns in the source's own table, so it
        // has no key of its own and is loaded with its source.
        b.Entity<ChannelSource>().OwnsOne(s => s.Playback);
        b.Entity<MovieSource>().OwnsOne(s => s.Playback);
        b.Entity<EpisodeSource>().OwnsOne(s => s.Playback);
        // Episode and SourceReport declare only a foreign-key integer with no navigation property,
        // so the relationship is named here to make the column a real foreign key.
        b.Entity<Episode>().HasOne<Series>().WithMany().HasForeignKey(e => e.SeriesId);
        b.Entity<SourceReport>().HasOne<ChannelSource>().WithMany().HasForeignKey(r => r.ChannelSourceId);
        // AppSetting has no Id property, so its string Key is the primary key and two settings
        // with the same key cannot be saved.
        b.Entity<AppSetting>().HasKey(s => s.Key);
    }
}
