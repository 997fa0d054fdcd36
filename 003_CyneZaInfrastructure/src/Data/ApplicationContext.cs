/*
 * Maps the app's local records onto an Entity Framework Core context with nine entity sets, each
 * given a key and non-unique lookup indexes in OnModelCreating, plus one required link from user
 * profiles to FIDO2 credentials. Options come from the injected constructor or, when none were
 * supplied, from OnConfiguring, which falls back to a SQLite file. The fluent code adds indexes, a
 * default, some lengths and the cascade link alongside the attributes on the entity classes.
 */
using CyneZa.Infrastructure.Entities;
using Microsoft.EntityFrameworkCore;

namespace CyneZa.Infrastructure.Data
{
    public class ApplicationContext : DbContext
    {
        /// <summary>
        /// Set to default! only to quiet nullable warnings; the DbContext base class assigns each
        /// DbSet property when the context is created.
        /// </summary>
        public DbSet<AuthenticatorFido2Credential> Fido2Credentials { get; set; } = default!;
        public DbSet<ValvavanSSOAccount> ValvavanSSOAccounts { get; set; } = default!;
        public DbSet<VersionCompatibilityResult> VersionCompatibilityResults { get; set; } = default!;
        public DbSet<OtpEntry> OtpEntries { get; set; } = default!;
        public DbSet<WorkstationAccount> WorkstationAccounts { get; set; } = default!;
        public DbSet<PasswordBasedWsCredentials> PasswordBasedWsCredentials { get; set; } = default!;
        public DbSet<VscWsCredentials> VscWsCredentials { get; set; } = default!;
        public DbSet<UserProfile> UserProfiles { get; set; } = default!;
        public DbSet<Notification> Notifications { get; set; } = default!;

        /// <summary>
        /// Used when options are built elsewhere, for example by dependency injection, so
        /// OnConfiguring finds them already configured.
        /// </summary>
        public ApplicationContext(DbContextOptions<ApplicationContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// Lets the context be created with no options; OnConfiguring then supplies the SQLite
        /// connection.
        /// </summary>
        public ApplicationContext()
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Skipping configured options keeps an injected provider or connection string from
            // being overridden.
            if (!optionsBuilder.IsConfigured)
            {
                // The path is relative, so the file's location depends on the process's working
                // directory.
                optionsBuilder.UseSqlite("Data Source=valvavan.db");
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<AuthenticatorFido2Credential>(entity =>
            {
                entity.HasKey(e => e.Id);
                // No HasIndex call in this method sets IsUnique, so these indexes only speed
                // lookups and sorting and allow duplicate values.
                entity.HasIndex(e => e.RpId);
                entity.HasIndex(e => e.DisplayName);
                entity.HasIndex(e => e.CreatedAt);
                entity.HasIndex(e => e.IsActive);

                // The database fills IsActive with true when an insert leaves the column out.
                entity.Property(e => e.IsActive)
                    .HasDefaultValue(true);
            });

            modelBuilder.Entity<ValvavanSSOAccount>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.UserId);
                entity.HasIndex(e => e.ServerUrl);
                entity.HasIndex(e => e.CreatedDateTime);
            });

            modelBuilder.Entity<VersionCompatibilityResult>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.CheckedAtUtc);
                entity.HasIndex(e => e.AppVersion);

                // On SQLite the engine does not enforce declared lengths.
                entity.Property(e => e.AggregatedCompatibilityStatus)
                    .IsRequired()
                    .HasMaxLength(32);

                entity.Property(e => e.AppVersion)
                    .IsRequired()
                    .HasMaxLength(32);

                // Required but with no length limit, so the JSON text can be any size.
                entity.Property(e => e.ServerResultsJson)
                    .IsRequired();
            });

            modelBuilder.Entity<OtpEntry>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.Issuer);
                entity.HasIndex(e => e.AccountName);
                entity.HasIndex(e => e.CreationDateTime);
            });

            modelBuilder.Entity<WorkstationAccount>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.WorkstationId);
                entity.HasIndex(e => e.DesktopName);
                entity.HasIndex(e => e.CreatedDateTime);
            });

            modelBuilder.Entity<PasswordBasedWsCredentials>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.V3SSOAccountId);
                entity.HasIndex(e => e.V4SSOAccountId);
                entity.HasIndex(e => e.Login);
                entity.HasIndex(e => e.ServerUrl);
                entity.HasIndex(e => e.CreatedDateTime);
            });

            modelBuilder.Entity<VscWsCredentials>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.V3SSOAccountId);
                entity.HasIndex(e => e.V4SSOAccountId);
                entity.HasIndex(e => e.Login);
                entity.HasIndex(e => e.ServerUrl);
                entity.HasIndex(e => e.VscName);
                entity.HasIndex(e => e.CreatedDateTime);
            });

            modelBuilder.Entity<UserProfile>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.Fido2CredentialId);
                entity.HasIndex(e => e.LastSyncedAt);
                entity.HasIndex(e => e.IsDefault);

                // WithMany without a navigation lets one credential back several profiles with no
                // collection pointing back; cascade delete removes every profile whose
                // Fido2CredentialId names a deleted credential.
                entity.HasOne(e => e.Fido2Credential)
                    .WithMany()
                    .HasForeignKey(e => e.Fido2CredentialId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<Notification>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.HasIndex(e => e.Timestamp);
                entity.HasIndex(e => e.IsRead);
            });
        }
    }
}
