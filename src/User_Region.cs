using SimpleJSON;

/// <summary>
/// A region's open state.
/// </summary>
public class User_Region {
	
	public int regionId;
	public bool isOpen;
	
	public User_Region(JSONNode json) {
		this.reset(json);
	}
	public User_Region(int regionId, bool isOpen) {
		this.reset(regionId, isOpen);
	}
	
	public void reset (JSONNode json) {
		// Missing keys read as 0 and false.
		this.reset(json["regionId"].AsInt, json["isOpen"].AsBool);
	}
	
	public void reset (int regionId, bool isOpen) {
		this.regionId = regionId;
		this.isOpen = false;	// Always false, because it will open after finished the quest.
	}

}
