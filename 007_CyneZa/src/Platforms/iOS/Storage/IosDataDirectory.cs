using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using Microsoft.Maui.Storage;

namespace CyneZa.Platforms.iOS.Storage;

/// <summary>
/// The iOS home of the authenticator's own data. The directory lies below FileSystem.AppDataDirectory and is
/// excluded from iCloud backup: none of it is meaningful off the phone it describes.
/// </summary>
public static class IosDataDirectory
{
    /// <summary>App-private, below the app data directory.</summary>
    public static string Path => System.IO.Path.Combine(FileSystem.AppDataDirectory, "DeviceBound");

    /// <summary>
    /// Creating an existing directory is harmless, and the backup exclusion is applied again on
    /// every call. A failed exclusion throws.
    /// </summary>
    public static void Prepare()
    {
        Directory.CreateDirectory(Path);
        ExcludeFromBackup(Path);
    }

    /// <summary>
    /// Where the primary database lives on iOS, returned so the context and the accessor share one answer.
    /// An existing copy at the new directory wins; otherwise a copy at the previous one - the app data
    /// directory - is moved over together with its WAL sidecars.
    ///
    /// Preparation problems come back as the exception instead of being thrown, and the returned path is
    /// where the database can still be opened.
    /// </summary>
    public static string PrepareDatabase(string fileName, out Exception? error)
    {
        var previousDirectory = FileSystem.AppDataDirectory;
        var previous = System.IO.Path.Combine(previousDirectory, fileName);
        var current = System.IO.Path.Combine(Path, fileName);

        error = null;
        try
        {
            Prepare();
        }
        catch (Exception e)
        {
            error = e;
            // The move is not attempted. An existing new copy is still preferred; otherwise the
            // previous path is returned, even when no file exists there.
            return File.Exists(current) ? current : previous;
        }

        // If neither copy exists, a fresh database is opened in the new directory. If both exist,
        // the previous copy is left where it is.
        if (File.Exists(current) || !File.Exists(previous))
            return current;

        // The WAL belongs to the main file and must not be left behind.
        var carried = new List<(string From, string To)>();
        try
        {
            // The main file (the "" suffix) moves last. An interrupted run therefore leaves it in
            // the previous directory, and the next call moves everything again; overwrite replaces
            // any sidecars already carried.
            foreach (var suffix in new[] { "-wal", "-shm", "" })
            {
                var from = previous + suffix;
                var to = current + suffix;
                if (!File.Exists(from))
                    continue;

                File.Move(from, to, overwrite: true);
                carried.Add((from, to));
            }

            return current;
        }
        catch (Exception e)
        {
            // Taking only some of the files would leave one database in two directories - the primary and its
            // WAL, or the database opened once in each of them - so the partial move is undone.
            error = e;
            // Only the files that were actually moved are taken back.
            foreach (var (from, to) in carried)
            {
                try { File.Move(to, from, overwrite: true); }
                catch (Exception) { /* the copy still exists; nothing else can be done */ }
            }

            return previous;
        }
    }

    /// <summary>
    /// Keeps the folders of the pre-directory stores out of iCloud backup.
    /// </summary>
    public static void ExcludeLegacyStores()
    {
        // Missing folders are skipped. A failed exclusion throws and leaves the remaining folders
        // unmarked.
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.Resources);

        foreach (var folder in LegacyStoreFolders)
        {
            var path = System.IO.Path.Combine(appData, folder);
            if (Directory.Exists(path))
                ExcludeFromBackup(path);
        }
    }

    /// <summary>
    /// Marks a file or folder as excluded from iCloud backup.
    /// Throws rather than swallowing the error, so the caller never believes a failed exclusion succeeded.
    /// </summary>
    public static void ExcludeFromBackup(string directory)
    {
        var url = NSUrl.FromFilename(directory);
        if (!url.SetResource(NSUrl.IsExcludedFromBackupKey, NSNumber.FromBoolean(true), out var error))
            throw new IOException($"Could not exclude {directory} from backups: {error?.LocalizedDescription}");
    }

    /// <summary>
    /// The folders that held the five pre-directory stores.
    /// </summary>
    static readonly string[] LegacyStoreFolders =
    [
        "Accounts",
        "VscAuthCredentialss",
        "OtpEntrys",
        "ValvavanSSOAccounts",
        "Data",
    ];
}
