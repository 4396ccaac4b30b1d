/*
 * Each test checks one helper rule against a fresh GAME_DATA_DIR path, set in the constructor
 * before every test. The directory itself is not created, so file saves must make it themselves.
 * Master records are built from JSON text or filled one column at a time through SetField.
 * ConfigModule's static settings are reloaded by reflection to act like a new process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Rules of the first-commit helpers: master record conversions, files, times and the settings store.
public class RuleTests
{
	public RuleTests()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "rule-tests-" + Guid.NewGuid().ToString("N")));
	}

	// MasterDatas.LoadFromText / SetField

	[Fact]
	public void LoadFromTextConvertsEachColumnByItsFieldType()
	{
		// regionId arrives as the text "24" but is stored as the int 24. The key with no matching
		// field does not mark the record empty.
		Master_QuestInfo quest = new Master_QuestInfo("{\"questId\":15001,\"regionId\":\"24\",\"isOpen\":true,\"isCleared\":false,\"unknown\":1}");

		Assert.False(quest.isEmpty);
		Assert.Equal(15001, quest.questId);
		Assert.Equal(24, quest.regionId);
		Assert.True(quest.isOpen);
		Assert.False(quest.isCleared);
	}

	[Fact]
	public void NullKeepsNumbersAndBoolsButIsTextForStrings()
	{
		Assert.False(new Master_QuestInfo("{\"questId\":1,\"clearFlag\":null,\"isOpen\":null}").isEmpty);

		// SetField takes the column name with its _dt_ prefix and the value as text. "null" leaves
		// the earlier 5 and 2.5 in place for the number columns, but a string column takes the
		// word itself.
		Master_Card card = new Master_Card();
		card.SetField("_dt_rarity", "5");
		card.SetField("_dt_chargeSkillMult", "2.5");
		card.SetField("_dt_rarity", "null");
		card.SetField("_dt_chargeSkillMult", "null");
		card.SetField("_dt_name", "null");
		Assert.Equal(5, card.rarity);
		Assert.Equal(2.5f, card.chargeSkillMult);
		Assert.Equal("null", card.name);

		Master_QuestInfo quest = new Master_QuestInfo("{\"isOpen\":true}");
		quest.SetField("_dt_isOpen", "null");
		Assert.True(quest.isOpen);
	}

	[Fact]
	public void IntArrayIsReadFromAJsonArray()
	{
		Master_Card card = new Master_Card();
		card.SetField("_dt_skillId", "[3,5]");
		Assert.Equal(new int[] { 3, 5 }, card.skillId);

		card.SetField("_dt_skillId", "[]");
		Assert.Empty(card.skillId);
	}

	[Fact]
	public void ConversionErrorLeavesTheRecordEmpty()
	{
		// questId comes before the failing clearFlag, so its converted value is kept even though
		// the record is flagged empty.
		Master_QuestInfo quest = new Master_QuestInfo("{\"questId\":15001,\"clearFlag\":\"abc\"}");

		Assert.True(quest.isEmpty);
		Assert.Equal(15001, quest.questId);
	}

	// FileModule

	[Fact]
	public void SavedFileIsReadBackWholeAndWithoutTheOldTail()
	{
		FileModule.FilePath path = new FileModule.FilePath("/Data/Sub/File");
		Assert.Null(FileModule.read(path));

		Assert.True(FileModule.save(path, "a much longer first text"));
		FileModule.save(path, "short");

		// A path with or without a leading slash names the same file.
		Assert.Equal("short", FileModule.read(new FileModule.FilePath("Data/Sub/File")));
		Assert.Equal(new[] { "File" }, FileModule.getDirFiles(new FileModule.FilePath("/Data/Sub")).ToArray());
		Assert.True(FileModule.delete(path));
		Assert.False(FileModule.exist(path));
		Assert.Empty(FileModule.getDirFiles(new FileModule.FilePath("/Data/None")));
	}

	// TimeLib

	[Fact]
	public void UnixTimeIsShownInJapanTime()
	{
		// 0 maps to 09:00 on the epoch day, a fixed nine-hour shift. 1491004800 is 2017-04-01
		// 00:00 UTC, so it also lands at 09:00.
		Assert.Equal(new DateTime(1970, 1, 1, 9, 0, 0), 0L.UnixtimeToDateTime());
		Assert.Equal(new DateTime(2017, 4, 1, 9, 0, 0), 1491004800L.UnixtimeToDateTime());
	}

	[Fact]
	public void DateTextIsReadOrGivesNull()
	{
		Assert.Equal(new DateTime(2017, 4, 1, 12, 34, 56), "2017-04-01 12:34:56".StringToDateTime());
		Assert.Null("0000-00-00 00:00:00".StringToDateTime());
		Assert.Null(((string)null).StringToDateTime());
		Assert.Null("2017/04/01".StringToDateTime());
	}

	[Fact]
	public void DayPassesOnlyAfterTheNextMidnight()
	{
		DateTime source = new DateTime(2017, 4, 1, 23, 59, 0);

		// From 23:59:00 on 1 April, exactly midnight still counts as the same day; only a moment
		// past it does.
		Assert.False(TimeLib.isDayPassed(new DateTime(2017, 4, 1, 23, 59, 59), source));
		Assert.False(TimeLib.isDayPassed(new DateTime(2017, 4, 2, 0, 0, 0), source));
		Assert.True(TimeLib.isDayPassed(new DateTime(2017, 4, 2, 0, 0, 1), source));
	}

	// ConfigModule

	[Fact]
	public void ConfigIsSavedAndReadBackWithDefaults()
	{
		ResetConfig();
		ConfigModule.set("battleSpeed", "3");
		ConfigModule.set("bgmvolume", "0.25");
		ConfigModule.save();
		ResetConfig();

		Assert.Equal(3, ConfigModule.getNum("battleSpeed", 2));
		// bgmvolume holds "0.25", which is not a whole number, so getNum falls back to the default
		// 2 while get returns the stored text.
		Assert.Equal(2, ConfigModule.getNum("bgmvolume", 2));
		Assert.Equal(2, ConfigModule.getNum("missing", 2));
		Assert.Equal("0.25", ConfigModule.get("bgmvolume", "0.2"));
		Assert.Equal("0.2", ConfigModule.get("missing", "0.2"));
	}

	// What a new process starts with: the settings read again from the file.
	static void ResetConfig()
	{
		// Replacing the private static loadMod field by name drops any settings held in memory. If
		// that field is renamed, GetField returns null and this line throws.
		typeof(ConfigModule).GetField("loadMod", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new AutoLoadModule("/Data/Config"));
	}
}
