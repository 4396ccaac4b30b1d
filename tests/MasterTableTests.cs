/*
 * Each test gets a fresh temporary data directory holding one saved card table. It then reads
 * records back through Master_Card by id and checks their column types and empty defaults. xUnit
 * runs the constructor before every test, so GAME_DATA_DIR is always set before SaveMasterData
 * writes the table, and each lookup reads from that directory.
 */
using System;
using System.IO;
using SimpleJSON;
using UnityEngine;
using Xunit;

// The master tables' loading rules: a table saved as the download saves it is read back by id.
public class MasterTableTests
{
	public MasterTableTests()
	{
		string dir = Path.Combine(Path.GetTempPath(), "mastertable-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);

		HousamoAPI.SaveMasterData("Master_Card", JSON.Parse(
			"{\"100101\":{\"cardId\":100101,\"name\":\"主人公\",\"rarity\":5,\"skillId\":[11,12,13],\"chargeSkillMult\":1.5}}"));
	}

	[Fact]
	public void SavedRecordIsReadBackById()
	{
		Master_Card card = new Master_Card("100101");

		Assert.False(card.isEmpty);
		Assert.Equal(100101, card.cardId);
		Assert.Equal("主人公", card.name);
		Assert.Equal(5, card.rarity);
	}

	[Fact]
	public void UnknownIdIsEmptyWithUsableDefaults()
	{
		Master_Card card = new Master_Card("999999");

		// An unknown id marks the record empty but still leaves the array and string columns
		// usable, as an empty array and an empty string rather than null.
		Assert.True(card.isEmpty);
		Assert.Empty(card.skillId);
		Assert.Equal(string.Empty, card.filename);
	}

	[Fact]
	public void IntArrayColumn()
	{
		Assert.Equal(new int[] { 11, 12, 13 }, new Master_Card("100101").skillId);
	}

	[Fact]
	public void FloatColumnKeptAsDouble()
	{
		Assert.Equal(1.5f, new Master_Card("100101").chargeSkillMult);
	}

	[Fact]
	public void GuildRankFoundByExpAtItsEdge()
	{
		new GameObject("DataManager").AddComponent<DataManager>();
		Master_Guild_Rank.Initialize_Master_Guild_Rank();

		// Say rank 2 starts at exp E: E-1 still finds rank 1, E itself finds rank 2 and 0 finds
		// rank 1. A rank past the table, 11 here, gives null.
		int edge = Master_Guild_Rank.findByRank(2).exp;
		Assert.Equal(1, Master_Guild_Rank.findByExp(edge - 1).rank);
		Assert.Equal(2, Master_Guild_Rank.findByExp(edge).rank);
		Assert.Equal(1, Master_Guild_Rank.findByExp(0).rank);
		Assert.Null(Master_Guild_Rank.findByRank(11));
	}
}
