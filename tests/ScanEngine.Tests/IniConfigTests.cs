/*
 * Exercises IniConfig reading and rewriting an INI file. Values and trailing semicolon memos are
 * read per section, and a missing key is answered with its default and saved into the file. A
 * missing file falls back to SeuicAPP.ini beside the program, and a malformed section layout
 * throws.
 */
using System;
using System.IO;
using ScanEngine;
using Tests;
using Xunit;

public class IniConfigTests
{
    /// <summary>IniConfig takes a path starting with a backslash as absolute (MONO_IOMAP maps it).</summary>
    static string Write(string text)
    {
        string file = Path.Combine(Programs.TempFolder(), "Test.ini");
        File.WriteAllText(file, text);
        return file.Replace('/', '\\');
    }

    [Fact]
    public void ReadsSectionsKeysAndMemosAndWritesTheDefaultOfAMissingKey()
    {
        string file = Write("[Common] ; general\nInterfaceCount = 2 ; two ports\n\n[Interface_(0)]\nPort=3\n");
        var ini = new IniConfig(file);
        Assert.True(ini.isExist());
        Assert.Equal("2", ini.GetProfileString("Common", "InterfaceCount", "0"));
        Assert.Equal("3", ini.GetProfileString("Interface_(0)", "Port", "1"));

        // Baudrate is absent from the file, so the default is returned and written under
        // Interface_(0). The New section does not exist yet, so it is appended.
        Assert.Equal("115200", ini.GetProfileString("Interface_(0)", "Baudrate", "115200"));
        Assert.Equal("x", ini.GetProfileString("New", "Key", "x"));
        string written = File.ReadAllText(file.Replace('\\', '/'));
        Assert.Contains("Baudrate = 115200", written);
        Assert.Contains("[New]", written);
        // each memo stays with its own line, once, through a load and a save
        Assert.Contains("[Common] ;general", written);
        // Saved lines take the form key, space-equals-space, value, two spaces and the memo. A
        // line without a memo still gets the separator, as Port shows.
        Assert.Contains("InterfaceCount = 2  ; two ports", written);
        Assert.Contains("Port = 3  ; " + Environment.NewLine, written);
        Assert.DoesNotContain("; ;", written);

        var again = new IniConfig(file);
        Assert.Equal("115200", again.GetProfileString("Interface_(0)", "Baudrate", "0"));
        Assert.Equal("2", again.GetProfileString("Common", "InterfaceCount", "0"));
        again.WriteProfileString("New", "Key", "y", "noted");
        written = File.ReadAllText(file.Replace('\\', '/'));
        Assert.Contains("Key = y  ; noted", written);
        Assert.DoesNotContain("; ;", written);
    }

    [Fact]
    public void AMissingFileReadsTheDefaultFileBesideTheProgram()
    {
        string defaultFile = (IniConfig.GetCurrentDir() + "SeuicAPP.ini").Replace('\\', '/');
        File.WriteAllText(defaultFile, "[Common]\nInterfaceCount=3\n");
        try
        {
            var ini = new IniConfig(Path.Combine(Programs.TempFolder(), "Missing.ini").Replace('/', '\\'));
            Assert.False(ini.isExist());
            Assert.Equal("3", ini.GetProfileString("Common", "InterfaceCount", "1"));
            // The fallback file is only read, and its text stays byte for byte as written.
            Assert.Equal("[Common]\nInterfaceCount=3\n", File.ReadAllText(defaultFile));
        }
        finally
        {
            File.Delete(defaultFile);
        }
    }

    [Fact]
    public void AMalformedSectionLineThrows()
    {
        // An empty section name and a key before any section both raise the base Exception type,
        // which Assert.Throws matches exactly.
        Assert.Throws<Exception>(() => new IniConfig(Write("[]\nA=1\n")));
        Assert.Throws<Exception>(() => new IniConfig(Write("A=1\n[S]\n")));
    }
}
