using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CyneZa.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Fido2Credentials",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    CredentialId = table.Column<string>(type: "TEXT", nullable: false),
                    RpId = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    ServiceName = table.Column<string>(type: "TEXT", nullable: false),
                    UserHandle = table.Column<string>(type: "TEXT", nullable: false),
                    DisplayName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Counter = table.Column<string>(type: "TEXT", nullable: false),
                    Keys = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastLogonDateTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Fido2Credentials", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Notifications",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    MessageKey = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    MessageArguments = table.Column<string>(type: "TEXT", nullable: true),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsRead = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Notifications", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "OtpEntries",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    AccountName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Issuer = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    Secret = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: false),
                    Period = table.Column<int>(type: "INTEGER", nullable: false),
                    Digits = table.Column<byte>(type: "INTEGER", nullable: false),
                    HashAlgorithm = table.Column<int>(type: "INTEGER", nullable: false),
                    CreationDateTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OtpEntries", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "PasswordBasedWsCredentials",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    V3SSOAccountId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    V4SSOAccountId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    Login = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    ServerUrl = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    CreatedDateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Password = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: false),
                    Domain = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    IsEditable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCloudServer = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastModifiedPasswordDateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ServerAccountId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    ServerAccountType = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PasswordBasedWsCredentials", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ValvavanSSOAccounts",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    UserName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    ServerUrl = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    SwVaultId = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    CreatedDateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastLogonDateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsMigratedToV4 = table.Column<bool>(type: "INTEGER", nullable: false),
                    V4MigrationDate = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ValvavanSSOAccounts", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VersionCompatibilityResults",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    AggregatedCompatibilityStatus = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    AppVersion = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    CheckedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ServerResultsJson = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VersionCompatibilityResults", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VscWsCredentials",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    V3SSOAccountId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    V4SSOAccountId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    Login = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    ServerUrl = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    CreatedDateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    VscName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    OtpCodeLength = table.Column<byte>(type: "INTEGER", nullable: false),
                    HotpMaxCounts = table.Column<uint>(type: "INTEGER", nullable: false),
                    Pin = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: true),
                    Counter = table.Column<uint>(type: "INTEGER", nullable: false),
                    HasOfflinePassword = table.Column<bool>(type: "INTEGER", nullable: false),
                    OfflineId = table.Column<char>(type: "TEXT", nullable: false),
                    LastLogonTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FullDomain = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    Domain = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    IsCloudServer = table.Column<bool>(type: "INTEGER", nullable: false),
                    HotpSecret = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VscWsCredentials", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "WorkstationAccounts",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    WorkstationId = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    DesktopName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    BleDeviceId = table.Column<Guid>(type: "TEXT", nullable: true),
                    PasswordBasedWsCredentialsIds = table.Column<string>(type: "TEXT", nullable: false),
                    VscWsCredentialsIds = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedDateTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkstationAccounts", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "UserProfiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsSsoAccountsManagementEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanConfigureNfc = table.Column<bool>(type: "INTEGER", nullable: false),
                    AppAuthSessionLifetime = table.Column<int>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    Fido2CredentialId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    LastSyncedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserProfiles", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserProfiles_Fido2Credentials_Fido2CredentialId",
                        column: x => x.Fido2CredentialId,
                        principalTable: "Fido2Credentials",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Fido2Credentials_CreatedAt",
                table: "Fido2Credentials",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_Fido2Credentials_DisplayName",
                table: "Fido2Credentials",
                column: "DisplayName");

            migrationBuilder.CreateIndex(
                name: "IX_Fido2Credentials_IsActive",
                table: "Fido2Credentials",
                column: "IsActive");

            migrationBuilder.CreateIndex(
                name: "IX_Fido2Credentials_RpId",
                table: "Fido2Credentials",
                column: "RpId");

            migrationBuilder.CreateIndex(
                name: "IX_Notifications_IsRead",
                table: "Notifications",
                column: "IsRead");

            migrationBuilder.CreateIndex(
                name: "IX_Notifications_Timestamp",
                table: "Notifications",
                column: "Timestamp");

            migrationBuilder.CreateIndex(
                name: "IX_OtpEntries_AccountName",
                table: "OtpEntries",
                column: "AccountName");

            migrationBuilder.CreateIndex(
                name: "IX_OtpEntries_CreationDateTime",
                table: "OtpEntries",
                column: "CreationDateTime");

            migrationBuilder.CreateIndex(
                name: "IX_OtpEntries_Issuer",
                table: "OtpEntries",
                column: "Issuer");

            migrationBuilder.CreateIndex(
                name: "IX_PasswordBasedWsCredentials_CreatedDateTime",
                table: "PasswordBasedWsCredentials",
                column: "CreatedDateTime");

            migrationBuilder.CreateIndex(
                name: "IX_PasswordBasedWsCredentials_Login",
                table: "PasswordBasedWsCredentials",
                column: "Login");

            migrationBuilder.CreateIndex(
                name: "IX_PasswordBasedWsCredentials_ServerUrl",
                table: "PasswordBasedWsCredentials",
                column: "ServerUrl");

            migrationBuilder.CreateIndex(
                name: "IX_PasswordBasedWsCredentials_V3SSOAccountId",
                table: "PasswordBasedWsCredentials",
                column: "V3SSOAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_PasswordBasedWsCredentials_V4SSOAccountId",
                table: "PasswordBasedWsCredentials",
                column: "V4SSOAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_UserProfiles_Fido2CredentialId",
                table: "UserProfiles",
                column: "Fido2CredentialId");

            migrationBuilder.CreateIndex(
                name: "IX_UserProfiles_IsDefault",
                table: "UserProfiles",
                column: "IsDefault");

            migrationBuilder.CreateIndex(
                name: "IX_UserProfiles_LastSyncedAt",
                table: "UserProfiles",
                column: "LastSyncedAt");

            migrationBuilder.CreateIndex(
                name: "IX_ValvavanSSOAccounts_CreatedDateTime",
                table: "ValvavanSSOAccounts",
                column: "CreatedDateTime");

            migrationBuilder.CreateIndex(
                name: "IX_ValvavanSSOAccounts_ServerUrl",
                table: "ValvavanSSOAccounts",
                column: "ServerUrl");

            migrationBuilder.CreateIndex(
                name: "IX_ValvavanSSOAccounts_UserId",
                table: "ValvavanSSOAccounts",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_VersionCompatibilityResults_AppVersion",
                table: "VersionCompatibilityResults",
                column: "AppVersion");

            migrationBuilder.CreateIndex(
                name: "IX_VersionCompatibilityResults_CheckedAtUtc",
                table: "VersionCompatibilityResults",
                column: "CheckedAtUtc");

            migrationBuilder.CreateIndex(
                name: "IX_VscWsCredentials_CreatedDateTime",
                table: "VscWsCredentials",
                column: "CreatedDateTime");

            migrationBuilder.CreateIndex(
                name: "IX_VscWsCredentials_Login",
                table: "VscWsCredentials",
                column: "Login");

            migrationBuilder.CreateIndex(
                name: "IX_VscWsCredentials_ServerUrl",
                table: "VscWsCredentials",
                column: "ServerUrl");

            migrationBuilder.CreateIndex(
                name: "IX_VscWsCredentials_V3SSOAccountId",
                table: "VscWsCredentials",
                column: "V3SSOAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_VscWsCredentials_V4SSOAccountId",
                table: "VscWsCredentials",
                column: "V4SSOAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_VscWsCredentials_VscName",
                table: "VscWsCredentials",
                column: "VscName");

            migrationBuilder.CreateIndex(
                name: "IX_WorkstationAccounts_CreatedDateTime",
                table: "WorkstationAccounts",
                column: "CreatedDateTime");

            migrationBuilder.CreateIndex(
                name: "IX_WorkstationAccounts_DesktopName",
                table: "WorkstationAccounts",
                column: "DesktopName");

            migrationBuilder.CreateIndex(
                name: "IX_WorkstationAccounts_WorkstationId",
                table: "WorkstationAccounts",
                column: "WorkstationId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Notifications");

            migrationBuilder.DropTable(
                name: "OtpEntries");

            migrationBuilder.DropTable(
                name: "PasswordBasedWsCredentials");

            migrationBuilder.DropTable(
                name: "UserProfiles");

            migrationBuilder.DropTable(
                name: "ValvavanSSOAccounts");

            migrationBuilder.DropTable(
                name: "VersionCompatibilityResults");

            migrationBuilder.DropTable(
                name: "VscWsCredentials");

            migrationBuilder.DropTable(
                name: "WorkstationAccounts");

            migrationBuilder.DropTable(
                name: "Fido2Credentials");
        }
    }
}
