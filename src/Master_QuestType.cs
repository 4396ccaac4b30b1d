/// <summary>
/// Fixed table of quest types, indexed by questTypeId (CSDEF.QUESTTYPE_*); row 0 is a "none"
/// placeholder. memoryName is the type's name in the story replay menu, null when the type is not
/// listed there.
/// </summary>
public class Master_QuestType {
	public int questTypeId;
	public string memoryName;

	/// <summary>
	/// Row count. Ids go up to 7, the type DataManager.GetIsQuestPlayable names only by number.
	/// </summary>
	public int dataSize = 8;

	public Master_QuestType(){

	}

	public void Initialize_Master_QuestType(){
		// Row 0 must already exist in DataManager.Instance.master_QuestType, as with Master_Weapon.
		for(int i=1; i < dataSize; i++){
			DataManager.Instance.master_QuestType[i] = new Master_QuestType();
		}
		DataManager.Instance.master_QuestType[0].questTypeId = 0;
		DataManager.Instance.master_QuestType[1].questTypeId = 1;
		DataManager.Instance.master_QuestType[2].questTypeId = 2;
		DataManager.Instance.master_QuestType[3].questTypeId = 3;
		DataManager.Instance.master_QuestType[4].questTypeId = 4;
		DataManager.Instance.master_QuestType[5].questTypeId = 5;
		DataManager.Instance.master_QuestType[6].questTypeId = 6;
		DataManager.Instance.master_QuestType[7].questTypeId = 7;
		// Love (4), youbi (5) and type 7 have no story to replay.
		DataManager.Instance.master_QuestType[0].memoryName = null;
		DataManager.Instance.master_QuestType[1].memoryName = "メイン";
		DataManager.Instance.master_QuestType[2].memoryName = "フリー";
		DataManager.Instance.master_QuestType[3].memoryName = "キャラ";
		DataManager.Instance.master_QuestType[4].memoryName = null;
		DataManager.Instance.master_QuestType[5].memoryName = null;
		DataManager.Instance.master_QuestType[6].memoryName = "限定";
		DataManager.Instance.master_QuestType[7].memoryName = null;
	}
}
