/*
 * Checks that settings are read from the App.config copied under {PATH}, and that Init falls back
 * to defaults when keys are missing. It also checks that the logger writes one file per level and
 * hour, only for levels up to LogLevel and only while logging is on.
 */
using System;
using System.IO;
using Galririx.SC.Extend.Common;
using Xunit;

public class SettingsAndLogTests
{
    [Fact]
    public void SettingsComeFromTheShippedAppConfigAndAMissingKeyKeepsTheDefaults()
    {
        Plant.Load();
        GlobalPara.Init();
        Assert.Equal("4", Config.GetAppSetting("LogLevel"));
        Assert.True(GlobalPara.EnableLog);
        Assert.Equal(4, GlobalPara.LogLevel);
        Assert.Throws<NullReferenceException>(() => Config.GetAppSetting("Missing"));

        // Overwrites the config with only LogLevel 5. The asserts below show that the other keys
        // then take their defaults and that the level becomes 1 rather than 5.
        File.WriteAllText(GlobalPara.Path + @"\Config/App.config", "<configuration><appSettings><add key=\"LogLevel\" value=\"5\" /></appSettings></configuration>");
        GlobalPara.Init();
        Assert.False(GlobalPara.EnableLog);
        Assert.Equal(1, GlobalPara.LogLevel);
        Assert.True(GlobalPara.EnableBatchSearch);
    }

    [Fact]
    public void LogWritesLevelsUpToLogLevelWhenEnabled()
    {
        Plant.Load();
        GlobalPara.Init(); // LogEnable true, LogLevel 4
        Loger.Debug("tank 1 filled");
        Loger.Test("not at level 4");
        GlobalPara.EnableLog = false;
        Loger.Error("not when disabled");

        string log = GlobalPara.Path + "\\Log\\" + DateTime.Now.ToString("yyyyMMddHH");
        Assert.Contains("Debug: tank 1 filled", File.ReadAllText(log + "-Debug.txt"));
        Assert.False(File.Exists(log + "-Test.txt"));
        Assert.False(File.Exists(log + "-Error.txt"));
    }
}
