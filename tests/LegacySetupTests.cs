/*
 * Runs LegacySetup.exe under mono in a fresh temporary folder, seeded with the named setup files,
 * each holding the same fixed sentence. The helper returns the exit code, the standard error text
 * and the JSON report, whose path is passed in through an environment variable. One test covers
 * files that are present but wrong, the other covers files that are absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class LegacySetupTests
{
    static (int Code, string Error, string Report) Run(params string[] setupFiles)
    {
        // Each run gets its own folder, so tests never share setup files or reports.
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "LegacySetup.exe"), Path.Combine(folder, "LegacySetup.exe"));
        // Each file exists but cannot match the genuine content.
        foreach (var file in setupFiles) File.WriteAllText(Path.Combine(folder, file), "not the vendor's file");
        var start = new ProcessStartInfo("mono", "LegacySetup.exe") { WorkingDirectory = folder, RedirectStandardError = true };
        start.Environment["NORBEBEX_LEGACY_TEST_REPORT"] = Path.Combine(folder, "report.json");
        using var process = Process.Start(start)!;
        // Standard error is read fully before WaitForExit, so the child cannot block on a full
        // pipe.
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // Throws if the program exited without writing the report.
        return (process.ExitCode, error, File.ReadAllText(Path.Combine(folder, "report.json")));
    }

    [Fact]
    public void SetupFilesThatAreNotGenuineFailVerificationBeforeTheSetupStarts()
    {
        // All three files are present, so the failure must come from verification, not from
        // absence.
        var (code, error, report) = Run("cryptopp.txt", "FC_License.exe", "OriginalSetup.exe");
        const string message = "Setup files failed verification. Download the installer again.";
        Assert.Equal(1, code);
        Assert.Contains(message, error);
        Assert.Contains("\"ok\":false", report);
        Assert.Contains("\"message\":\"" + message + "\"", report);
        Assert.Contains("{3D31CE5D-553D-4A28-9B1B-3AB0EFA93E2F}", report);
        // The report having no msiLog key shows that the setup never started.
        Assert.DoesNotContain("msiLog", report);
    }

    [Fact]
    public void MissingSetupFilesAreNamedInTheReport()
    {
        // Only the executable is copied, so the message should name cryptopp.txt as missing.
        var (code, _, report) = Run();
        Assert.Equal(1, code);
        Assert.Matches("\"message\":\".*cryptopp\\.txt", report);
    }
}
