/// <summary>
/// Builds one HousamoAPI request object for each server endpoint. Each static method fills a
/// string-to-string parameter dictionary, usually adds the key from HousamoAPI.GetAuthKey under
/// auth_key, and returns a new HousamoAPI with an HTTP verb and a path. Many of them chain
/// setFuncError and setFuncSuccess delegates. The success delegates parse the SimpleJSON response
/// and write it into the shared DataManager.Instance object: account flags, player status,
/// characters, cards, items, parties, gacha, quests, support players and friends. When no key is
/// stored, GetAccountLogin and PostAccountTutorialProgress return null instead of a request, while
/// the other methods that send a key send an empty auth_key.
/// </summary>
public class HousamoAPIFactory {
    //////////////////////////////////
    // AccessPoint
    //////////////////////////////////

	/**
	 * check if the masterdata tables got updated
	 *
	 * @return
	 */
	static public HousamoAPI GetMasterDataList()
	{
        // The version string from HousamoAPI decides the path. "0" selects the bare check path,
        // and any other value is appended as one more segment, so "12" gives
        // /mastertable/check/12.
        string masterDataVersions = HousamoAPI.GetMasterDataVersions();
		System.Collections.Generic.Dictionary<string, string> api_param = new System.Collections.Generic.Dictionary<string, string>();
        // Neither branch adds an auth key, so this check can be built before any account exists on
        // the device.
        if(masterDataVersions != "0") {
            return new HousamoAPI("GET", "/mastertable/check/" + masterDataVersions, api_param);
        } else {
            return new HousamoAPI("GET", "/mastertable/check", api_param);
        }
	}

	/**
	 * @param tableName
	 * @param path
	 * @return
	 */
	static public HousamoAPI GetMasterData(string tableName, string path)
	{
		System.Collections.Generic.Dictionary<string, string> api_param = new System.Collections.Generic.Dictionary<string, string>();
		// tableName and path are joined with no separator, so path must bring its own leading
		// slash if one is wanted. For example, tableName "item" with path "/2" gives
		// /mastertable/get/item/2.
		return new HousamoAPI("GET", "/mastertable/get/" + tableName + path, api_param);
	}



    //////////////////////////////////
    // Account
    //////////////////////////////////
	/**
	* Account Login
	* @return
	*/
	static public HousamoAPI GetAccountLogin()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        // With no stored key, the device is treated as having no account. Both DataManager flags
        // are reset and null is returned instead of a request, so every caller must check for null
        // before using the result.
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合は通信しない
            DataManager.Instance.hasAccount = false;
            DataManager.Instance.tutorialProgress = 0;
            return null;
        } else {
            api_param["auth_key"] = authkey;
        }

		// The error delegate returns false for every failure and writes nothing. The account flags
		// therefore keep whatever values they held before the call.
		return new HousamoAPI("POST", "/account/login", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
	        // A false result counts as "no account" and resets progress to 0. On true, progress is
	        // read from tutorialProgress, and login bonuses are rebuilt only when the response
	        // carries a loginBonus node.
	        if (!json["result"].AsBool) {
                    DataManager.Instance.hasAccount = false;
                    DataManager.Instance.tutorialProgress = 0;
                } else {
                    DataManager.Instance.hasAccount = true;
                    DataManager.Instance.tutorialProgress = json["tutorialProgress"].AsInt;
                    if(json["loginBonus"] != null)  {
                        DataManager.Instance.user_LoginBonus.ResetBonuses(json["loginBonus"]);
                    }
                }
                return true;
            });

	}

	/**
	* Account Register
	* @param String playerName
	* @param int bodyType
	* @param int gender
	* @param option
	* @return
	*/
	static public HousamoAPI PostAccountRegister(string playerName, int bodyType, int gender , System.Collections.Generic.Dictionary<string, string>  option)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        // Option entries are copied before the required keys are written. If an option uses the
        // name player_name, body_type or gender, the argument value written afterwards replaces
        // it.
        if(option != null)  {
            // optionから設定可能なパラメータを引き継ぐ
            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in option) {
                api_param[pair.Key] = pair.Value;
            }
        }

        // 必須パラメータ
        api_param["player_name"] = playerName;
        // Numbers are sent as decimal strings, so a bodyType of 2 becomes "2".
        api_param["body_type"] = bodyType.ToString ();
        api_param["gender"] = gender.ToString ();

		// No auth key is sent, because this request is the one whose response supplies authKey.
		// Registration goes out as GET.
		return new HousamoAPI("GET", "/account/register", api_param)
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
				bool res = false;
				int i;
				// SaveAuthKey is tried up to five times and stops at the first call that returns
				// true. If all five fail, only an error is logged, and the delegate still returns
				// true.
				for (i = 0; i < 5; ++i) {
					if (HousamoAPI.SaveAuthKey(json["authKey"].Value)) {
						res = true;
						break;
					}
				}

				// res stays false only when none of the five attempts returned true.
				if (res == false) {
					UnityEngine.Debug.LogError("auth key save error");
				}
            	// tutorial フラグはチュートリアルで立てます
                return true;
			});
	}

	/**
	 * チュートリアルの進捗状況をセットする
	 * @param progress
	 * @return
	 */
	static public HousamoAPI PostAccountTutorialProgress(int progress) {

        System.Collections.Generic.Dictionary<string, string> api_param = new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        // This uses the same no-key handling as login. The flags are reset, no request is created,
        // and the caller receives null.
        if(authkey == null) {
            // 鍵がない場合は通信しない
            DataManager.Instance.hasAccount = false;
            DataManager.Instance.tutorialProgress = 0;
            return null;
        } else {
            api_param["auth_key"] = authkey;
        }

        // A progress value that does not exceed the stored one is only logged, and the request is
        // still built with it. With a stored value of 5 and a progress of 3, the log reads "(5) =>
        // (3)".
        if(DataManager.Instance.tutorialProgress >= progress) {
                UnityEngine.Debug.LogError("tutorialProgress minimum set!!(" + DataManager.Instance.tutorialProgress.ToString () + ") => (" + progress + ")");
        }

        api_param["auth_key"] = authkey;
        api_param["progress"] = progress.ToString();

		return new HousamoAPI("POST", "/account/tutorialProgress", api_param)
			.setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                // A missing or false result logs the server's errorMessage along with the
                // requested progress, then returns false without touching tutorialProgress.
                if(json["result"] == null || !json["result"].AsBool) {
                    UnityEngine.Debug.LogError("TUTORIAL PROGRESS UPDATE ERROR!!! [progress:" + progress.ToString () + "][" + json["errorMessage"].Value + "]");
                    return false;
                }

                // The stored progress only moves forward. With 5 stored, a successful update to 3
                // leaves 5, and an update to 7 stores 7.
                if(DataManager.Instance.tutorialProgress < progress) {
                    DataManager.Instance.tutorialProgress = progress;
                }
                return true;
            });
	}

    /**
    *  プレーヤー情報の更新
    * @param api_param
    * @return
    */
    static public HousamoAPI PostAccountEdit(System.Collections.Generic.Dictionary<string, string> api_param)  {
        // A null argument is replaced with a new dictionary. A non-null argument is the caller's
        // own object, and auth_key is written into it.
        if(api_param == null) {
            api_param = new System.Collections.Generic.Dictionary<string, string>();
        }
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        // If no key is stored, the empty string set above is sent as auth_key.
        api_param["auth_key"] = authkey;
        return new HousamoAPI("POST", "/account/edit", api_param);

    }


    /**
     * プレーヤー情報のパスワードを更新する
     * @param password
     * @return
     */
    static public HousamoAPI PostAccountSetPassword(string password)  {
        System.Collections.Generic.Dictionary<string, string> api_param = new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
        // The password is sent as given, next to the key. No delegate is attached, so nothing in
        // DataManager changes when the response arrives.
        api_param["password"] = password;

        return new HousamoAPI("POST", "/account/setPassword", api_param);
    }


    /**
     * 引き継ぎコード
     *
     * @return
     */
    static public HousamoAPI GetAccountInheritingCode()
    {
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;

        // This is sent as GET carrying only the key. With no success delegate attached, the
        // returned code is not stored by this method.
        return new HousamoAPI("GET", "/account/getInheritingCode", api_param);
    }



    /**
     * 引き継ぎ
     *
     * @param inheritingCode
     * @param password
     * @return
     */
    static public HousamoAPI PostAccountReconnection(string inheritingCode, string password)
    {
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();

        // This call never reads the stored key. It can therefore be built on a device that has no
        // key yet, using only the inheriting code and password.
        api_param["inheriting_code"] = inheritingCode;
        api_param["password"] = password;

        return new HousamoAPI("POST", "/account/reconnection", api_param);
    }



	/**
	 * @param productId
	 * @return
	 */
	 static public HousamoAPI PostPurchaseItemSelect(string productId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		// The product id is passed through unchanged.
		api_param["product_id"] = productId;

		// Only an error delegate that returns false is attached. A success handler can still be
		// chained onto the returned object by the caller.
		return new HousamoAPI("POST", "/purchase/itemSelect", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errCode, string errMsg) {
                return false;
            });
	}

	/**
	 * @param historyId
	 * @param statusCode
	 * @return
	 */
	 static public HousamoAPI PostPurchaseHistoryUpdate(int historyId, int statusCode)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		// Both numbers are sent as decimal strings.
		api_param["history_id"] = historyId.ToString();
        api_param["status_code"] = statusCode.ToString();

		// As with the item selection call, only an error delegate is set here.
		return new HousamoAPI("POST", "/purchase/historyUpdate", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errCode, string errMsg) {
                return false;
            });
	}


	static public HousamoAPI PostReceiptData(string receiptPath, string filename) {
        // The two-argument form always sends a non-bulk request. The filename argument is not used
        // in building the request.
        return PostReceiptData(receiptPath, filename, false);
    }
	static public HousamoAPI PostReceiptData(string receiptPath, string filename, bool isBulk)
	{
		System.Collections.Generic.Dictionary<string, string> api_param = new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		api_param["auth_key"] = authkey;

        // レシートとシグネチャ
        string receiptData = string.Empty;
        string signatureData = string.Empty;
        // The receipt file is read once. If the text parses as JSON, its receipt and signature
        // fields are sent. Any exception from parsing or field access falls into the bare catch,
        // which sends the whole text as the receipt with an empty signature.
        string readFileData = FileModule.read(new FileModule.FilePath(receiptPath));
        try {
            // もしJSONならパースして利用する
            SimpleJSON.JSONNode receiptJson = SimpleJSON.JSONNode.Parse(readFileData);
            receiptData = receiptJson["receipt"].Value;
            signatureData = receiptJson["signature"].Value;
        } catch {
            // JSONではないのでファイルをそのまま利用する
            receiptData = readFileData;
        }
		api_param["receipt"] = receiptData;
		api_param["signature"] = signatureData;

        // バルクフラグ
        if(isBulk) {
            // bulk is added only when isBulk is true. Otherwise the key is absent rather than set
            // to "0".
            api_param["bulk"] = "1";
        }

        string apiPath = string.Empty;
        // Every call, bulk or not, is sent to this one path.
        apiPath = "/purchase/sendReceiptGoogle";
        return new HousamoAPI("POST", apiPath, api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errCode, string errMsg) {
                return false;
            })
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                // A null body or a missing result returns false before anything is written. The
                // receipt file and isPurchasingSuccess are both left as they were.
                if(json == null) { return false; }
                if(json["result"] == null) { return false; }

                // Only an accepted receipt deletes the file at receiptPath and sets
                // isPurchasingSuccess to true.
                if(json["result"].AsBool) {
                    // 成功ならレシートは削除
                    FileModule.delete(new FileModule.FilePath(receiptPath));
                    DataManager.Instance.isPurchasingSuccess = true;
                    return true;
                }
                // A refused receipt marks the purchase as unsuccessful and ends the call; the kept file is sent again later.
                DataManager.Instance.isPurchasingSuccess = false;
				return true;
            });
	}

	//////////////////////////////////
	// User
	//////////////////////////////////
	static public HousamoAPI GetUserStatus ()
	{
		System.Collections.Generic.Dictionary<string, string> api_param = new System.Collections.Generic.Dictionary<string, string> ();
		string authkey = HousamoAPI.GetAuthKey ();

		if (authkey == null) {
			authkey = string.Empty;
		}

		api_param ["auth_key"] = authkey;

        // This parameterless form reads the caller's own status. The success delegate overwrites
        // user_Player field by field.
        return new HousamoAPI ("GET", "/user/status", api_param)
                .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                    return false;
                })
                .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                    // No field is checked for presence. Each assignment takes whatever the
                    // SimpleJSON accessor yields for that key, and playerSurname is filled from
                    // playerFirstName.
                    DataManager.Instance.user_Player.playerSurname = json ["playerFirstName"].Value;
                    DataManager.Instance.user_Player.playerName = json ["playerName"].Value;
                    DataManager.Instance.user_Player.playerNickname = json ["playerNickname"].Value;
                    DataManager.Instance.user_Player.playerId = json ["playerId"].AsInt;
                    DataManager.Instance.user_Player.playerRank = json ["rank"].AsInt;
                    DataManager.Instance.user_Player.playerRankExp = json ["rankExp"].AsInt;
                    DataManager.Instance.user_Player.guildExp = json ["guildExp"].AsInt;
                    DataManager.Instance.user_Player.playerAp = json ["ap"].AsInt;
                    DataManager.Instance.user_Player.playerMaxAp = json ["maxAp"].AsInt;

                    // The server gives a number of seconds from now, which is stored as an
                    // absolute UTC time. A value of 300 received at 12:00:00 UTC is stored as
                    // 12:05:00 UTC.
                    DataManager.Instance.user_Player.nearRestApTime = System.DateTime.UtcNow.AddSeconds (json["nearRestApTime"].AsInt);
                    DataManager.Instance.user_Player.sex = json["gender"].AsInt;
                    DataManager.Instance.user_Player.bodyType = json["bodyType"].AsInt;
                    DataManager.Instance.user_Player.voiceType = json["voiceId"].AsInt;
                    return true;
                });
	}

	/// <summary>
	/// This overload adds player_id and attaches no delegates, so unlike the parameterless form it
	/// never writes the response into user_Player.
	/// </summary>
	static public HousamoAPI GetUserStatus(int playerId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["player_id"] = playerId.ToString();

		return new HousamoAPI("GET", "/user/status", api_param);
	}

	//AP回復アイテムを使用
	static public HousamoAPI PostUserUseRepairItem(int itemId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();
		if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
		}
		api_param["auth_key"] = authkey;
		// Only the item id and key are sent. With no delegate attached, playerAp is not updated by
		// this request.
		api_param["item_id"] = itemId.ToString();

		return new HousamoAPI("POST", "/user/useRepairItem", api_param);
	}

	/**
	* ユーザーが所有しているキャラリストを取得する
	* @return
	*/
	static public HousamoAPI GetUserCharacterList ()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;

		return new HousamoAPI("GET", "/user/characterList", api_param)
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                // A response without a characters node returns false before Clear runs, so the
                // existing character map survives a malformed reply.
                if(json["characters"] == null) {
                    return false;
                }

                // The map is cleared and rebuilt, keyed by charaId. If two entries share an id,
                // the later one replaces the earlier.
                DataManager.Instance.user_Chara.Clear();
                foreach(SimpleJSON.JSONNode child in json["characters"].Childs)  {
                    User_Chara upUserChara = new User_Chara();
                    upUserChara.charaId = child["characterId"].AsInt;

                    // 所持しているか
                    upUserChara.have = child["isHaving"].AsBool;

                    // 親愛度MAX後に解禁されたセリフがないか
                    upUserChara.loverCharaId = child["loveCharacterId"].AsInt;

                    // loverCharaId is read as an int, so a missing loveCharacterId is stored as
                    // whatever AsInt yields for an absent key.
                    DataManager.Instance.user_Chara[upUserChara.charaId] = upUserChara;
                }

				return true;
			});
	}

	/**
	* プレイヤーが所有しているカードの一覧を取得
	* @return
	*/
	static public HousamoAPI GetUserCardList()
	{
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();

        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;

		return new HousamoAPI("GET", "/user/cardList", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
            return false;
            })
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {

                    // Cards are not cleared first, unlike items below. Each node goes to
                    // setUser_Card, which decides how an existing card is updated.
                    if (json ["cards"] == null) {
                        return false;
                    }

					 foreach (SimpleJSON.JSONNode jsonNode in json["cards"].Childs) {
	                    DataManager.Instance.setUser_Card (jsonNode);
	                }

				return true;
			});
	}

	/**
	* プレイヤーの所持アイテムのリストを取得
	*
	* @return
	*/
	static public HousamoAPI GetUserItemList()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		return new HousamoAPI("GET", "/user/itemList", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {

				// The missing-node check comes before clearUser_Item, so a reply without items
				// keeps the old item list.
				if (json ["items"] == null) {
					return false;
				}

				// Items are cleared before the loop, so an item absent from this response is
				// removed from DataManager.
				DataManager.Instance.clearUser_Item ();
				foreach (SimpleJSON.JSONNode jsonNode in json["items"].Childs) {
					DataManager.Instance.setUser_Item (jsonNode);
				}

				return true;
			});
	}



	//////////////////////////////////
	// Party
	//////////////////////////////////

	static public HousamoAPI GetPartyList()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		api_param["auth_key"] = authkey;

		return new HousamoAPI ("GET", "/party/list", api_param)
			.setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
			return false;
		})
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {

				if (json ["parties"] == null) {
					return false;
				}

				// A new array of User_Team.dataSize slots replaces the old one, and every slot
				// starts out null. setTeam_Data can then fill only the slots the response names.
				DataManager.Instance.user_Team = new User_Team[User_Team.dataSize];
				for(int i = 0; i < DataManager.Instance.user_Team.Length; i++) {
					DataManager.Instance.user_Team[i] = null;
				}

				foreach (SimpleJSON.JSONNode jsonNode in json["parties"].Childs) {
					DataManager.Instance.setTeam_Data (jsonNode);
				}

				// Any slot still null after the loop gets an empty team numbered slot index plus
				// one. Slot 0 becomes team 1 and slot 2 becomes team 3, so every slot is non-null
				// afterwards.
				for(int i = 0; i < DataManager.Instance.user_Team.Length; i++) {
					if(DataManager.Instance.user_Team[i] == null) {
						DataManager.Instance.user_Team[i] = new User_Team();
						DataManager.Instance.user_Team[i].teamSerialId = i+1;
					}
				}

				// The selected party is set only after the array is complete.
				DataManager.Instance.setCurrentPartyId(json["selectedPartyId"].AsInt);

				return true;
			});
	}


	static public HousamoAPI PostSetCard(int cardId, int partyId, int partyPosition)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		api_param["auth_key"] = authkey;
		// card_id is left out when cardId is 0, so the request carries only party_id and
		// position_id.
		if (cardId != 0) {
			api_param ["card_id"] = cardId.ToString ();
		}
		api_param["party_id"] = partyId.ToString ();
		api_param["position_id"] = partyPosition.ToString();

		return new HousamoAPI("POST", "/party/setCard", api_param);
	}

	static public HousamoAPI PostSetParty(User_Team team)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		// cardIdをコピーし、サポートのポジションを変える
		int[] cardIds = new int[team.cardId.Length];
		for(int i = 0; i < team.cardId.Length; i++)  {
			cardIds[i] = team.cardId[i];
		}
		// The check allows supportPosition to equal the length, which maps to the last index. A
		// value past the length leaves every slot as copied.
		if(team.supportPosition <= team.cardId.Length)  {
			// The support slot is 1-based: supportPosition 1 replaces cardIds[0]. The copy is
			// edited so team.cardId itself keeps the real card id.
			cardIds[team.supportPosition - 1] = 999999999;
		}

		// カンマ区切りの文字列にしてやる
		string cardIdsStr = string.Empty;
		// The ids are joined with commas. Cards {11, 22, 33} with supportPosition 2 are sent as
		// "11,999999999,33".
		for(int i = 0; i < cardIds.Length; i++)  {
			if(cardIdsStr != string.Empty) { cardIdsStr += ","; }
			cardIdsStr += cardIds[i].ToString();
		}

		api_param["auth_key"] = authkey;
		api_param ["party_id"] = team.teamSerialId.ToString();
		api_param ["cards"] = cardIdsStr;
        // The joined string is logged exactly as it is sent.
        UnityEngine.Debug.Log("SEND CARDS " + cardIdsStr);

		return new HousamoAPI ("POST", "/party/setParty", api_param)
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {

				// The whole response is passed to setTeam_Data, the same method GetPartyList calls
				// for each party node.
				if (json ["partyId"].Value != null) {
					DataManager.Instance.setTeam_Data (json);
				}

				return true;
			});
	}

	/**
	* ガチャリストを取得する
	* @return
	*/
	static public HousamoAPI GetGachaList()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;

		return new HousamoAPI("GET", "/gacha/list", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                    // 開催中のみ表示する
                    System.Collections.Generic.List<SimpleJSON.JSONNode> gachaList = new System.Collections.Generic.List<SimpleJSON.JSONNode> ();
                    // The current UTC time is shifted by nine hours before it is compared with
                    // termFrom and termTo, which are read with DateTime.Parse. Both bounds are
                    // inclusive, so a gacha whose termTo equals now is kept.
                    System.DateTime now = System.DateTime.UtcNow.AddHours(9.0);
                    foreach (SimpleJSON.JSONNode child in json["gachas"].Childs) {
                        System.DateTime limitFrom = System.DateTime.Parse (child ["termFrom"].Value);
                        System.DateTime limitTo = System.DateTime.Parse (child ["termTo"].Value);

                        if (now < limitFrom || now > limitTo) {
                            continue;
                        }
                        gachaList.Add (child);
                    }

                    // ガチャIDでソートしよう　IDの降順
                    gachaList.Sort ((x, y) => y["gachaId"].AsInt - x["gachaId"].AsInt);

                    // The filtered, sorted list replaces gachaList as a whole on every successful
                    // response.
                    DataManager.Instance.gachaList = gachaList;
                    return true;
                });
	}

	/**
	 * ガチャを引く
	 * @param gachaId
	 * @param priceTypeId
	 * @return
	 */
	static public HousamoAPI PostGachaExec(int gachaId, int priceTypeId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
        api_param["gacha_id"] = gachaId.ToString();
        api_param["price_type_id"] = priceTypeId.ToString();

        // gachaResult is cleared while the request is built, so it stays null until the success
        // delegate calls setGachaResult with the response.
        DataManager.Instance.gachaResult = null;

		return new HousamoAPI("POST", "/gacha/exec", api_param)
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                DataManager.Instance.setGachaResult(json);
                return true;
            });
	}

	//////////////////////////////////
	// Message
	//////////////////////////////////

	/**
	* お知らせメッセージを取得する
	* @return
	*/
	static public HousamoAPI GetMessageList()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;

		// Only an error delegate is attached, so the message list is not stored by this method.
		return new HousamoAPI("GET", "/message/list", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            });
	}

	/**
	* お知らせを読んだことをサーバー側に知らせる
	* @param messageId
	* @return
	*/
	static public HousamoAPI GetMessageRead(int messageId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["message_id"] = messageId.ToString();

		// The read notice is sent as GET with the message id. No success delegate is attached.
		return new HousamoAPI("GET", "/message/read", api_param)
            .setFuncError(delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            });
	}

	/**
	 * お知らせページで報酬を受け取る際に通信
	 * @param messageId
	 * @return
	 */
	static public HousamoAPI PostMessageReceive(int messageId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["message_id"] = messageId.ToString();

		// Receiving a reward attaches no delegates. Any resulting changes to items or cards have
		// to be fetched through the list calls.
		return new HousamoAPI("POST", "/message/receive", api_param);
	}

	/**
	* お知らせを削除する
	* @param messageId
	* @return
	*/
	static public HousamoAPI PostMessageDelete(int messageId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["message_id"] = messageId.ToString();

		// Deletion attaches no delegates, so nothing in DataManager changes when it succeeds.
		return new HousamoAPI("POST", "/message/delete", api_param);
	}


	//////////////////////////////////
	// Quest
	//////////////////////////////////
	/**
	 * 各リージョンのクエストの進行度を取得する
	 * @return
	 */
	static public HousamoAPI GetQuestRegionList()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		return new HousamoAPI("GET", "/quest/regionList", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {

				// The missing-node check returns false before any region is written.
				if (json ["regions"] == null) {
					return false;
				}

				// Regions are not cleared first. Each node goes to setUser_Region, which decides
				// how an existing region is updated.
				foreach (SimpleJSON.JSONNode jsonNode in json["regions"].Childs) {
					DataManager.Instance.setUser_Region (jsonNode);
				}

				return true;
			});
	}

    /**
     * 各クエストの進行度を取得する
     * @return
     */
    static public HousamoAPI GetQuestQuestList()
    {
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
        return new HousamoAPI("GET", "/quest/questList", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {

                if (json ["quests"] == null) {
                    return false;
                }

                // Quest progress is passed one entry at a time to setMaster_QuestInfo, and nothing
                // is cleared beforehand.
                foreach (SimpleJSON.JSONNode jsonNode in json["quests"].Childs) {
                    DataManager.Instance.setMaster_QuestInfo (jsonNode);
                }

                return true;
            });
    }

	/**
	 * サポートプレーヤーのリストを取得する
	 * @param questId
	 * @return
	 */
	static public HousamoAPI GetQuestSupportList(int questId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["quest_id"] = questId.ToString();

		return new HousamoAPI("GET", "/quest/supportList", api_param)
        .setFuncError(delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
            return false;
        })
		.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
			// A missing result counts as success. Only an explicit false stops before the support
			// list is cleared.
			if(json["result"] != null) {
				if(!json["result"].AsBool) {
					return false;
				}
			}

			// 所持データを初期化
			DataManager.Instance.user_SupportPlayer.Clear ();
			// Every child of the root node is passed to addUserSupportPlayer, rather than the
			// children of a named array.
			foreach (SimpleJSON.JSONNode child in json.Childs)
			{
				DataManager.Instance.addUserSupportPlayer(child);
			}

			return true;
		});
	}

	/**
	* バトル作成前の最終チェック
	* @return
	*/
	static public HousamoAPI GetBattleReserveCheck()
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;

		// This is sent as POST and has no success delegate. The error delegate that returns true
		// is the only outcome hook set here.
		return new HousamoAPI("POST", "/battle/reserveCheck", api_param)
		.setFuncError(delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMessage) {
			// 通信失敗時にも戦闘可能として処理する
			return true;
		});
	}

	/**
	 * バトルを開始する
	 * @param questId
	 * @param partyId
	 * @param supportId
	 * @return
	 */
	static public HousamoAPI PostBattleStart(int questId, int partyId, int supportId)
	{
		// Building this request clears user_Quest.isReady. The success delegate sets it back to
		// true only after a full parse, so any early return leaves it false.
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();

		// バトルデータの初期化
        DataManager.Instance.user_Quest.isReady = false;

        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["quest_id"] = questId.ToString();
		api_param["party_number"] = partyId.ToString();
		// friend_id is sent only for a positive supportId. With 0 or a negative value, the key is
		// absent.
		if(supportId > 0) {
			api_param["friend_id"] = supportId.ToString();
		}

		return new HousamoAPI("POST", "/battle/start", api_param)
			.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {

			// 通信失敗時
			if(json["result"] == null || !json["result"].AsBool) {
                // Every failure branch shows a popup with a CLOSE button and returns true. The
                // needSupportRefresh branch and the errorMessage branch both show the server's
                // message, and only a reply with neither flag nor message gets the fixed text.
                UnityEngine.Debug.LogError("ERROR " + json["errorMessage"].Value);
				if(json["needSupportRefresh"] != null && json["needSupportRefresh"].AsBool) {
					PopupWindowManager win = PopupWindowManager.CreateWindow();
					win.AddMessage(json["errorMessage"].Value);
					win.AddButton("CLOSE", null);
					win.Show();
				} else if(json["errorMessage"] != null) {
					PopupWindowManager win = PopupWindowManager.CreateWindow();
					win.AddMessage(json["errorMessage"].Value);
					win.AddButton("CLOSE", null);
					win.Show();
				} else {
                    PopupWindowManager win = PopupWindowManager.CreateWindow();
                    win.AddMessage("クエストデータの通信にてエラーが発生しました。");
                    win.AddButton("CLOSE", null);
                    win.Show();
                }
				return true;
			}

            // Both formation and enemyList must be present. formation is only checked here and is
            // never read later.
            if(json["formation"] == null || json["enemyList"] == null) {
                PopupWindowManager win = PopupWindowManager.CreateWindow();
                win.AddMessage("クエストデータの通信にてエラーが発生しました。");
                win.AddButton("CLOSE", null);
                win.Show();
                return true;
            }

            User_Quest uq = DataManager.Instance.user_Quest;
            // uq.Clear runs only after the response passes both checks, so a failed start keeps
            // the previous quest data apart from isReady.
            uq.Clear();

            // JSONをパースする
            int phaseLen = json["enemyList"].Count;
            if(phaseLen < 0) { phaseLen = 0; }

            System.Collections.Generic.List<User_Quest.Phase> phases = new System.Collections.Generic.List<User_Quest.Phase>();
            foreach(SimpleJSON.JSONNode jsonPhase in json["enemyList"].Childs)  {
                // この階層の情報がない場合はスルー
                if(jsonPhase["enemies"] == null) { continue; }
                // A phase without an enemies node is skipped together with its drops. Phase
                // numbers in the list can therefore have gaps, for example 1 and 3.
                User_Quest.Phase phase = new  User_Quest.Phase();
                phase.phaseNo = jsonPhase["phase"].AsInt;

                // エネミーのセット
                foreach(SimpleJSON.JSONNode jsonEnemy in jsonPhase["enemies"].Childs) {
                    User_Quest.Phase.Enemy enemy = new User_Quest.Phase.Enemy(jsonEnemy["card_id"].AsInt,
                                                                              jsonEnemy["lv"].AsInt,
                                                                              new User_Quest.Phase.Enemy.Position(jsonEnemy["position_x"].AsInt,
                                                                                                                  jsonEnemy["position_y"].AsInt));
                    // hp and atk override the values from the constructor only when the response
                    // carries them.
                    if(jsonEnemy["hp"] != null) { enemy.setHp(jsonEnemy["hp"].AsInt); }
                    if(jsonEnemy["atk"] != null) { enemy.setAtk(jsonEnemy["atk"].AsInt); }
                    phase.addEnemy(enemy);
                }

                // ドロップアイテム
                if(jsonPhase["drops"] != null) {
                    foreach(SimpleJSON.JSONNode jsonDrop in jsonPhase["drops"].Childs) {
                        User_Quest.Phase.Drop.Type dropType = User_Quest.Phase.Drop.Type.NONE;

                        // typeがnullもくる問題
                        if(jsonDrop["type"] != null) {
	                        // Type 1 becomes a card and type 2 an item. Any other value reaches
	                        // continue, which in C# moves on to the next drop, so that drop is
	                        // never added.
	                        switch(jsonDrop["type"].AsInt) {
	                            case 1: // card
	                            dropType = User_Quest.Phase.Drop.Type.CARD;
	                            break;
	                            case 2: // item
	                            dropType = User_Quest.Phase.Drop.Type.ITEM;
	                            break;
	                            default:
	                            continue;
	                        }
	                    } else {
	                    	// With no type, the id decides: 100001 counts as a card, and 100000 or
	                    	// below counts as an item.
	                    	if(jsonDrop["id"].AsInt > 100000) {
	                    		dropType = User_Quest.Phase.Drop.Type.CARD;
	                    	} else {
	                    		dropType = User_Quest.Phase.Drop.Type.ITEM;
	                    	}
	                    }
                        phase.addDrop(new User_Quest.Phase.Drop(jsonDrop["id"].AsInt, jsonDrop["num"].AsInt, dropType));
                    }
                }

                phases.Add(phase);
            }

            // フェーズ単位のドロップ
            foreach(SimpleJSON.JSONNode dropItem in json["dropItemList"].Childs) {
                int phaseNo = dropItem["phase_no"].AsInt;
                // A phase_no of 0 is read as phase 1. A number with no matching phase goes to the
                // first phase in the list, so with phases 1 and 3, phase_no 2 lands in phase 1.
                if(phaseNo == 0) { phaseNo = 1; }

                // 該当フェーズがない場合は先頭のフェーズに入れる
                User_Quest.Phase dropPhase = phases.Find(delegate (User_Quest.Phase _phase) { return _phase.phaseNo == phaseNo; });
                if(dropPhase == null) {
                    dropPhase = phases[0];
                }

                int id = dropItem["object_id"].AsInt;
                int num = dropItem["object_value"].AsInt;
                // Entries from dropItemList are always typed ITEM, with no id-based check.
                User_Quest.Phase.Drop.Type type = User_Quest.Phase.Drop.Type.ITEM;
                dropPhase.addDrop(new User_Quest.Phase.Drop(id, num, type));
            }

            // フェーズ単位のドロップ
            foreach(SimpleJSON.JSONNode dropCard in json["dropCardList"].Childs) {
                int phaseNo = dropCard["phase_no"].AsInt;
                // Card drops are placed into phases by the same rules as item drops.
                if(phaseNo == 0) { phaseNo = 1; }

                // 該当フェーズがない場合は先頭のフェーズに入れる
                User_Quest.Phase dropPhase = phases.Find(delegate (User_Quest.Phase _phase) { return _phase.phaseNo == phaseNo; });
                if(dropPhase == null) {
                    dropPhase = phases[0];
                }

                int id = dropCard["object_id"].AsInt;
                int num = dropCard["object_value"].AsInt;
                // Entries from dropCardList are always typed CARD, whatever their id.
                User_Quest.Phase.Drop.Type type = User_Quest.Phase.Drop.Type.CARD;
                dropPhase.addDrop(new User_Quest.Phase.Drop(id, num, type));
            }

            uq.phases = new User_Quest.Phase[phases.Count];
            // The phases are stored in the order they arrived, with the enemy-less phases already
            // left out.
            uq.phases = phases.ToArray();

            // Party members come from the partyMember array and the support player from
            // supportInfo. Each is parsed by its own getByJson.
            uq.partyMemberList = User_Quest.PartyMember.getByJson (json ["partyMember"].AsArray);
			uq.supportPlayer = User_Quest.SupportPlayer.getByJson (json ["supportInfo"]);

            // isReady becomes true only here, after every part of the quest has been written into
            // uq.
            uq.isReady = true;

			return true;
		});
	}

	/**
	 * バトルでコンティニューするときに通信
	 * @param questId
	 * @return
	 */
	static public HousamoAPI PostBattleResurrect(int questId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["quest_id"] = questId.ToString();

		return new HousamoAPI("POST", "/battle/resurrect", api_param);
	}

	/**
	 * バトルを放棄する
	 * @param questId
	 * @return
	 */
	static public HousamoAPI PostBattleGiveup(int questId)
	{
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["quest_id"] = questId.ToString();

		return new HousamoAPI("POST", "/battle/giveup", api_param);
	}

	/**
	* バトルをクリアした結果を通知する
	* @param questId
	* @param add_params
	* @return
	*/
	static public HousamoAPI PostBattleClear(int questId, System.Collections.Generic.Dictionary<string, string> add_params){

		System.Collections.Generic.Dictionary<string, string> api_param;

		// A dictionary supplied by the caller is used directly, so auth_key and quest_id are
		// written into the caller's object.
		if (add_params != null) {
			api_param = add_params;
	    } else {
	    	api_param = new System.Collections.Generic.Dictionary<string, string> ();
	    }

		string authkey = HousamoAPI.GetAuthKey();
        if(authkey == null) {
            // 鍵がない場合はダメな感じ
            authkey = string.Empty;
        }
        api_param["auth_key"] = authkey;
		api_param["quest_id"] = questId.ToString();

		// hash作成
		System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> params_lst = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

		foreach (System.Collections.Generic.KeyValuePair<string,string> value in api_param ) {
			params_lst.Add(value);
		}

		params_lst.Sort((a, b) => string.Compare(a.Key, b.Key));//キーの昇順に並び替え

		return new HousamoAPI("POST", "/battle/clear", api_param)
		.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
            // A failed clear is only logged and returns true, leaving clearInfo untouched. On
            // success, setData fills the clearInfo object that user_Quest already holds.
            if(json["result"] == null || !json["result"].AsBool) {
                UnityEngine.Debug.LogError("ERROR " + json["errorMessage"].Value);
                return true;
            }

            User_Quest.QuestClear clearInfo = DataManager.Instance.user_Quest.clearInfo;
            clearInfo.setData(json);
            return true;
		});
	}

	//////////////////////////////////
	// Character
	//////////////////////////////////

	/**
	 * カードに強化値を加算する
	 * @param cardId
	 * @param useItems
	 * @return
	 */
	static public HousamoAPI PostCharacterStrengthenCard(int cardId, System.Collections.Generic.List<int> useItems) {

		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string> ();
		// The ids are joined with commas: {5, 5, 9} is sent as "5,5,9", and an empty list sends an
		// empty string. useItems must not be null, because foreach over null throws.
		foreach(int v in useItems) {
			list.Add (v.ToString ());
		}

		api_param["auth_key"] = authkey;
		api_param["card_id"] = cardId.ToString ();
		api_param["items"] = string.Join (",", list.ToArray ());

		return new HousamoAPI("POST", "/character/strengthenCard", api_param)
		.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
			// A failed and a successful result both return true. Failure only adds a log line with
			// the server's errorMessage.
			if(json["result"] == null || !json["result"].AsBool) {
				UnityEngine.Debug.LogError("ERROR " + json["errorMessage"].Value);
				return true;
			}
			return true;
		});
	}

	/**
	 * カードにスキル経験値を加算する
	 * @param cardId
	 * @param useItems
	 * @return
	 */
	static public HousamoAPI PostCharacterStrengthenSkill(int cardId, System.Collections.Generic.List<int> useItems) {

		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string> ();
		// The items parameter is built exactly as for PostCharacterStrengthenCard, with the same
		// comma joining and the same non-null requirement. Only the path differs.
		foreach(int v in useItems) {
			list.Add (v.ToString ());
		}

		api_param["auth_key"] = authkey;
		api_param["card_id"] = cardId.ToString ();
		api_param["items"] = string.Join (",", list.ToArray ());

		return new HousamoAPI("POST", "/character/strengthenSkill", api_param)
		.setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
			// As with the card strengthening call, failure is only logged and the delegate returns
			// true either way.
			if(json["result"] == null || !json["result"].AsBool) {
				UnityEngine.Debug.LogError("ERROR " + json["errorMessage"].Value);
				return true;
			}
			return true;
		});
	}

	/**
	 * カードを限界突破する
	 * @param cardId
	 * @return
	 */
	static public HousamoAPI PostCharacterLimitBreak(int cardId) {

		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		api_param["auth_key"] = authkey;
		api_param["card_id"] = cardId.ToString ();

		// No delegates are attached, so the card's new state has to be read back through
		// GetUserCardList.
		return new HousamoAPI("POST", "/character/limitBreak", api_param);
	}

    /**
	 * 親愛度をリセットする
	 * @param characterId
	 * @return
	 */
    static public HousamoAPI PostCharacterResetLover(int characterId) {
		System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
		string authkey = HousamoAPI.GetAuthKey();

		if (authkey == null) {
			authkey = string.Empty;
		}

		api_param["auth_key"] = authkey;
		api_param["character_id"] = characterId.ToString ();

		// The key sent is character_id, not a card id. No delegates are attached.
		return new HousamoAPI("POST", "/character/resetLover", api_param);
    }

    /**
     * フレンド一覧を取得する
     * @return
     */
    static public HousamoAPI GetFriendList() {
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();

        if (authkey == null) {
            authkey = string.Empty;
        }

        api_param["auth_key"] = authkey;

        return new HousamoAPI("GET", "/friend/list", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                // An explicit false result or a missing friends node returns false before the map
                // is replaced, so the previous friend map survives.
                if(json["result"] != null) {
                    if(!json["result"].AsBool) {
                        return false;
                    }
                }

                if(json ["friends"] == null) {
                    return false;
                }

                // A new dictionary replaces the old one, keyed by playerId.
                DataManager.Instance.user_FriendPlayer = new System.Collections.Generic.Dictionary<int, User_FriendPlayer> ();

                DataManager.Instance.user_FriendPlayer.Clear ();
                foreach (SimpleJSON.JSONNode child in json["friends"].Childs)
                {
                    User_FriendPlayer addData = new User_FriendPlayer(child);
                    // Entries whose playerId is 0 are skipped. If two entries share a playerId,
                    // the later one replaces the earlier.
                    if(addData.playerId == 0) { continue; }

                    DataManager.Instance.user_FriendPlayer[addData.playerId] = addData;
                }

                return true;
            });
    }

    /**
     * フレンドリクエスト一覧を取得する
     * @return
     */
    static public HousamoAPI GetFriendRequestList() {
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();

        if (authkey == null) {
            authkey = string.Empty;
        }

        api_param["auth_key"] = authkey;

        return new HousamoAPI("GET", "/friend/requestList", api_param)
            .setFuncError (delegate(UnityEngine.WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) {
                return false;
            })
            .setFuncSuccess (delegate(SimpleJSON.JSONNode json) {
                if(json["result"] != null) {
                    if(!json["result"].AsBool) {
                        return false;
                    }
                }

                // As with the friend list, the checks on result and friendRequests both come
                // before the map is replaced.
                if(json ["friendRequests"] == null) {
                    return false;
                }

                DataManager.Instance.user_FriendRequest = new System.Collections.Generic.Dictionary<int, User_FriendRequest> ();
                DataManager.Instance.user_FriendRequest.Clear ();

                foreach (SimpleJSON.JSONNode child in json["friendRequests"].Childs)
                {
                    User_FriendRequest addData = new User_FriendRequest(child);
                    // Requests with playerId 0 are skipped, and a repeated playerId keeps the last
                    // request seen.
                    if(addData.playerId == 0) { continue; }
                    DataManager.Instance.user_FriendRequest[addData.playerId] = addData;
                }

                return true;
            });
    }

    /**
     * フレンドリクエストを飛ばす
     * @param playerId
     * @return
     */
    static public HousamoAPI PostFriendSendRequest(int playerId) {
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();

        if (authkey == null) {
            authkey = string.Empty;
        }

        api_param["auth_key"] = authkey;
        // The target player id is sent as a decimal string. No delegates are attached, so the
        // request list is not refreshed by this call.
        api_param["player_id"] = playerId.ToString();

        return new HousamoAPI("POST", "/friend/sendRequest", api_param);
    }

    /**
     * フレンドを解除する
     * @param playerId
     * @return
     */
    static public HousamoAPI PostFriendLeave(int playerId) {
        System.Collections.Generic.Dictionary<string, string> api_param=new System.Collections.Generic.Dictionary<string, string>();
        string authkey = HousamoAPI.GetAuthKey();

        if (authkey == null) {
            authkey = string.Empty;
        }

        api_param["auth_key"] = authkey;
        api_param["player_id"] = playerId.ToString();

        // Leaving attaches no delegates, so user_FriendPlayer still holds the player until
        // GetFriendList runs again.
        return new HousamoAPI("POST", "/friend/leave", api_param);
    }
}
