/*
 * Drives the menu scene: it scrolls clouds, restarts the music, and opens the upgrade,
 * achievement, heart and ranking windows, each built from NGUI prefabs. Shared player state lives
 * on the person component of the object tagged "model". Local flags are kept in PlayerPrefs under
 * kj, login, heart, cj0 to cj8 and jlbj. The upgrade rows come from Modle's kjlistmodel table,
 * indexed first by item and then by the level string from person.Kjlist. Purchases and ad rewards
 * post to the server through coroutines; their JSON replies overwrite person's Point or Kjlist and
 * then call openkj to rebuild the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public class start : MonoBehaviour
{
	public GameObject kjw;

	public GameObject kjmodel;

	public GameObject kjroot;

	public UILabel point;

	private JsonData kjlistmodel;

	private JsonData kjo;

	public List<GameObject> cloudlist;

	public UILabel num;

	public UILabel mark;

	public GameObject phbmodel;

	public GameObject phnw;

	public GameObject phbroot;

	public GameObject cjmodel;

	public GameObject cjroot;

	public GameObject cjw;

	public GameObject cjw2;

	public GameObject cj2;

	public GameObject mew;

	public GameObject meheart;

	public GameObject meroot;

	public UILabel log;

	/// <summary>
	/// Minimum gap between person.Login and the stored "login" value before the ad row is offered
	/// again. openkj compares against it with a strict greater-than.
	/// </summary>
	private int time = 1800;

	/// <summary>
	/// Item index 0 to 4 that gets the ad button this time, or -1 when no item qualifies.
	/// HandleShowResult sends it to the server as kid.
	/// </summary>
	private int adIndex;

	public GameObject mask;

	private void Start()
	{
		// Expects the "model" object to already carry person with Gameid set. That object is
		// looked up by tag in every method and never cached.
		Advertisement.Initialize(GameObject.FindGameObjectWithTag("model").GetComponent<person>().Gameid);
		this.kjlistmodel = new Modle().kjlistmodel;
		AudioSource music = GameObject.FindGameObjectWithTag("model").GetComponent<AudioSource>();
		// A track that is already playing is stopped and replayed, so entering this scene always
		// starts the music from the beginning.
		if (music.isPlaying)
		{
			music.Stop();
			music.Play();
		}
		else
		{
			music.Play();
		}
		// Once Pan is 4 or more, a rewarded video is shown on entry and the mask stays on until
		// the callback hides it.
		if (GameObject.FindGameObjectWithTag("model").GetComponent<person>().Pan >= 4)
		{
			ShowOptions showOptions = new ShowOptions();
			showOptions.resultCallback = this.HandlePanShowResult;
			Advertisement.Show("rewardedVideo", showOptions);
			this.mask.SetActive(true);
		}
	}

	private void Update()
	{
		foreach (GameObject cloud in this.cloudlist)
		{
			// Moves each cloud left in world space by a fixed step every frame, so its speed
			// follows the frame rate. z becomes 0 because the Vector3 is built only from x and y.
			cloud.transform.position = new Vector3(cloud.transform.position.x - 0.0006f, cloud.transform.position.y);
			// The wrap check uses local space: once a cloud passes -730 it jumps to 770 and
			// scrolls across again.
			if (cloud.transform.localPosition.x < -730f)
			{
				cloud.transform.localPosition = new Vector3(770f, cloud.transform.localPosition.y);
			}
		}
	}

	public void startgame()
	{
		SceneManager.LoadScene(2);
	}

	public void opencj()
	{
		int childCount = this.cjroot.transform.childCount;
		this.cjw.SetActive(true);
		// Children are destroyed from the last index down, so GetChild stays valid while the old
		// rows are cleared.
		for (int i = childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(this.cjroot.transform.GetChild(i).gameObject);
		}
		for (int j = 0; j < 9; j++)
		{
			GameObject row = UnityEngine.Object.Instantiate<GameObject>(this.cjmodel, this.cjroot.transform);
			// The sprite name pairs the achievement index with its stored flag. For example, j=2
			// with cj2 unset gives "c2-0", and with cj2=1 it gives "c2-1".
			row.transform.GetChild(0).GetComponent<UISprite>().spriteName = "c" + j + "-" + PlayerPrefs.GetInt("cj" + j);
			if (PlayerPrefs.GetInt("cj" + j) != 0)
			{
				row.transform.GetChild(1).GetComponent<UILabel>().text = "达成☆";
			}
		}
		this.cjroot.GetComponent<UITable>().Reposition();
	}

	public void openme()
	{
		this.mew.SetActive(true);
	}

	public void createme()
	{
		UnityEngine.Object.Instantiate<GameObject>(this.meheart, this.meroot.transform);
		// Each press adds a heart and bumps the persisted counter. From 99 on, every press calls
		// checkcj, which shows and records achievement 3 only the first time.
		PlayerPrefs.SetInt("heart", PlayerPrefs.GetInt("heart") + 1);
		if (PlayerPrefs.GetInt("heart") >= 99)
		{
			this.checkcj();
		}
	}

	private void checkcj()
	{
		if (PlayerPrefs.GetInt("cj3") == 0)
		{
			this.showcj(3);
			PlayerPrefs.SetInt("cj3", 1);
		}
	}

	private void showcj(int id)
	{
		this.cjw2.SetActive(true);
		this.cj2.GetComponent<UISprite>().spriteName = "cj" + id;
	}

	public void openkj()
	{
		int childCount = this.kjroot.transform.childCount;
		for (int i = childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(this.kjroot.transform.GetChild(i).gameObject);
		}
		this.kjo = GameObject.FindGameObjectWithTag("model").GetComponent<person>().Kjlist;
		this.point.text = GameObject.FindGameObjectWithTag("model").GetComponent<person>().Point.ToString();
		// Chooses adIndex. With no "kj" key, a random index from 0 to 4 is drawn and stored. A
		// stored -1, written after a rewarded ad, means pick at random among items whose
		// current-level cost is at most 2500, without storing that pick. Any other stored value is
		// reused as is.
		if (PlayerPrefs.HasKey("kj"))
		{
			if (PlayerPrefs.GetInt("kj") == -1)
			{
				List<int> cheap = new List<int>();
				for (int j = 0; j < 5; j++)
				{
					if ((int)this.kjlistmodel[j][this.kjo[j].ToString()]["cost"] <= 2500)
					{
						cheap.Add(j);
					}
				}
				if (cheap.Count > 0)
				{
					// For example, with cheap = [1, 3] and Random.value 0.7, floor(0.7*2) = 1, so
					// adIndex is 3.
					this.adIndex = cheap[Mathf.FloorToInt(UnityEngine.Random.value * cheap.Count)];
				}
				else
				{
					this.adIndex = -1;
				}
			}
			else
			{
				this.adIndex = PlayerPrefs.GetInt("kj");
			}
		}
		else
		{
			this.adIndex = Mathf.FloorToInt(UnityEngine.Random.value * 5f);
			PlayerPrefs.SetInt("kj", this.adIndex);
		}
		MonoBehaviour.print("kj:" + PlayerPrefs.GetInt("kj"));
		bool showAd = false;
		// On the very first visit the ad is shown and the current Login is recorded. After that,
		// the ad returns only when Login exceeds the value saved by SendPostAdkj after the last
		// reward by more than time.
		if (PlayerPrefs.HasKey("login"))
		{
			if (GameObject.FindGameObjectWithTag("model").GetComponent<person>().Login - PlayerPrefs.GetInt("login") > this.time)
			{
				showAd = true;
			}
		}
		else
		{
			showAd = true;
			PlayerPrefs.SetInt("login", GameObject.FindGameObjectWithTag("model").GetComponent<person>().Login);
		}
		MonoBehaviour.print("几号" + this.adIndex);
		MonoBehaviour.print("是否广告" + showAd);
		MonoBehaviour.print("时间" + GameObject.FindGameObjectWithTag("model").GetComponent<person>().Login);
		MonoBehaviour.print("春村时间" + PlayerPrefs.GetInt("login"));
		for (int k = 0; k < 5; k++)
		{
			GameObject row = UnityEngine.Object.Instantiate<GameObject>(this.kjmodel, this.kjroot.transform);
			row.transform.GetChild(0).GetComponent<UISprite>().spriteName = "kj" + k;
			// The button is renamed to its item index so that updatekj can recover k with
			// int.Parse.
			row.transform.GetChild(1).name = k.ToString();
			// kjlistmodel[k] holds a "des" text plus one entry per level string, each with "num"
			// and "cost". kjo[k] selects the current level.
			row.transform.GetChild(2).GetComponent<UILabel>().text = (string)this.kjlistmodel[k]["des"] + this.kjlistmodel[k][this.kjo[k].ToString()]["num"];
			if (this.adIndex == k)
			{
				if (showAd)
				{
					row.transform.GetChild(3).GetComponent<UILabel>().text = "观看广告";
					// Level "20" shows the top-level label and gets no click handler, so a maxed
					// item can be neither bought nor used for the ad.
					if (this.kjo[k].ToString() == "20")
					{
						row.transform.GetChild(4).GetComponent<UILabel>().text = "最高级";
					}
					else
					{
						row.transform.GetChild(4).GetComponent<UILabel>().text = this.kjo[k].ToString() + "级";
						UIEventListener.Get(row.transform.GetChild(1).gameObject).onClick = this.lookad;
					}
				}
				else
				{
					// When no ad is due, the chosen row behaves like any other: its cost is shown
					// and a click calls updatekj.
					row.transform.GetChild(3).GetComponent<UILabel>().text = this.kjlistmodel[k][this.kjo[k].ToString()]["cost"].ToString();
					if (this.kjo[k].ToString() == "20")
					{
						row.transform.GetChild(4).GetComponent<UILabel>().text = "最高级";
					}
					else
					{
						row.transform.GetChild(4).GetComponent<UILabel>().text = this.kjo[k].ToString() + "级";
						UIEventListener.Get(row.transform.GetChild(1).gameObject).onClick = this.updatekj;
					}
				}
			}
			else
			{
				row.transform.GetChild(3).GetComponent<UILabel>().text = this.kjlistmodel[k][this.kjo[k].ToString()]["cost"].ToString();
				if (this.kjo[k].ToString() == "20")
				{
					row.transform.GetChild(4).GetComponent<UILabel>().text = "最高级";
				}
				else
				{
					row.transform.GetChild(4).GetComponent<UILabel>().text = this.kjo[k].ToString() + "级";
					UIEventListener.Get(row.transform.GetChild(1).gameObject).onClick = this.updatekj;
				}
			}
		}
		this.kjw.SetActive(true);
		this.kjroot.GetComponent<UITable>().Reposition();
	}

	private void updatekj(GameObject go)
	{
		int kid = int.Parse(go.name);
		// Only the local Point is checked. If it is too low nothing happens; otherwise buykj posts
		// the cost and the server's reply becomes the new state.
		if (GameObject.FindGameObjectWithTag("model").GetComponent<person>().Point >= (int)this.kjlistmodel[kid][this.kjo[kid].ToString()]["cost"])
		{
			this.buykj((int)this.kjlistmodel[kid][this.kjo[kid].ToString()]["cost"], kid);
		}
	}

	private void lookad(GameObject go)
	{
		ShowOptions showOptions = new ShowOptions();
		showOptions.resultCallback = this.HandleShowResult;
		Advertisement.Show("rewardedVideo", showOptions);
		this.mask.SetActive(true);
	}

	private void HandleShowResult(ShowResult result)
	{
		this.mask.SetActive(false);
		if (result == ShowResult.Finished)
		{
			Debug.Log("Video completed - Offer a reward to the player");
			WWWForm wwwform = new WWWForm();
			wwwform.AddField("uid", PlayerPrefs.GetString("jlbj"));
			wwwform.AddField("kid", this.adIndex);
			// Setting kj to -1 makes the next openkj choose a fresh cheap item for the ad.
			PlayerPrefs.SetInt("kj", -1);
			base.StartCoroutine(this.SendPostAdkj("https://www.game-server.example/drapp/adkj.php/", wwwform));
		}
		else if (result == ShowResult.Skipped)
		{
			Debug.LogWarning("Video was skipped - Do NOT reward the player");
		}
		else if (result == ShowResult.Failed)
		{
			Debug.LogError("Video failed to show");
		}
	}

	private void HandlePanShowResult(ShowResult result)
	{
		this.mask.SetActive(false);
		if (result == ShowResult.Finished)
		{
			// Only a completed view clears Pan. A skipped or failed view leaves it at 4 or more,
			// so the video is shown again on the next Start.
			GameObject.FindGameObjectWithTag("model").GetComponent<person>().Pan = 0;
		}
		else if (result == ShowResult.Skipped)
		{
			Debug.LogWarning("Video was skipped - Do NOT reward the player");
		}
		else if (result == ShowResult.Failed)
		{
			Debug.LogError("Video failed to show");
		}
	}

	private IEnumerator SendPostAdkj(string _url, WWWForm _wForm)
	{
		WWW postData = new WWW(_url, _wForm);
		yield return postData;
		if (postData.error != null)
		{
			Debug.Log(postData.error);
		}
		else
		{
			string text = postData.text;
			JsonData jsonData = JsonMapper.ToObject(text);
			// The reply replaces the level list. Storing the current Login restarts the gap that
			// openkj checks before offering the ad again.
			GameObject.FindGameObjectWithTag("model").GetComponent<person>().Kjlist = jsonData["kjlist"];
			PlayerPrefs.SetInt("login", GameObject.FindGameObjectWithTag("model").GetComponent<person>().Login);
			this.openkj();
		}
		yield return null;
	}

	public void social()
	{
		Application.OpenURL(GameObject.FindGameObjectWithTag("model").GetComponent<person>().Adurl);
	}

	public void closew()
	{
		// Closes whichever window holds the pressed button by deactivating that button's parent.
		UICamera.currentTouch.current.transform.parent.gameObject.SetActive(false);
	}

	private IEnumerator SendPost(string _url, WWWForm _wForm)
	{
		WWW postData = new WWW(_url, _wForm);
		yield return postData;
		if (postData.error != null)
		{
			Debug.Log(postData.error);
		}
		else
		{
			string text = postData.text;
			JsonData jsonData = JsonMapper.ToObject(text);
			// Both point and kjlist are taken from the server reply, then openkj rebuilds the rows
			// with the new values.
			GameObject.FindGameObjectWithTag("model").GetComponent<person>().Point = (int)jsonData["point"];
			GameObject.FindGameObjectWithTag("model").GetComponent<person>().Kjlist = jsonData["kjlist"];
			this.openkj();
		}
		yield return null;
	}

	private void buykj(int jian, int kid)
	{
		WWWForm wwwform = new WWWForm();
		wwwform.AddField("uid", PlayerPrefs.GetString("jlbj"));
		wwwform.AddField("jian", jian);
		wwwform.AddField("kid", kid);
		base.StartCoroutine(this.SendPost("https://www.game-server.example/drapp/background.php/", wwwform));
	}

	public void openphb()
	{
		WWWForm wwwform = new WWWForm();
		wwwform.AddField("uid", PlayerPrefs.GetString("jlbj"));
		base.StartCoroutine(this.SendPostPhb("https://www.game-server.example/drapp/getphb.php/", wwwform));
	}

	private IEnumerator SendPostPhb(string _url, WWWForm _wForm)
	{
		WWW postData = new WWW(_url, _wForm);
		yield return postData;
		if (postData.error != null)
		{
			Debug.Log(postData.error);
		}
		else
		{
			this.phnw.SetActive(true);
			string text = postData.text;
			JsonData jsonData = JsonMapper.ToObject(text);
			int childCount = this.phbroot.transform.childCount;
			for (int i = childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(this.phbroot.transform.GetChild(i).gameObject);
			}
			this.BubbleSort(jsonData["list"]);
			int count = jsonData["list"].Count;
			// Only the first 100 entries after sorting get rows.
			if (count > 100)
			{
				count = 100;
			}
			bool found = false;
			for (int j = 0; j < count; j++)
			{
				GameObject row = UnityEngine.Object.Instantiate<GameObject>(this.phbmodel, this.phbroot.transform);
				row.transform.GetChild(0).GetComponent<UILabel>().text = (j + 1).ToString();
				row.transform.GetChild(1).GetComponent<UILabel>().text = jsonData["list"][j]["money"].ToString();
				row.transform.GetChild(2).GetComponent<UILabel>().text = jsonData["list"][j]["nick"].ToString();
				// Each listed uid is compared with the lowercase hex MD5 of the "jlbj" string, in
				// both lower and upper case, so either casing from the server matches. Every row
				// also appends both values to the log label.
				string myUid = this.Getmd5(PlayerPrefs.GetString("jlbj"));
				this.log.text = this.log.text + myUid + "\n";
				this.log.text = this.log.text + "全部uid:" + (string)jsonData["list"][j]["uid"] + "\n";
				if ((string)jsonData["list"][j]["uid"] == myUid.ToLower() || (string)jsonData["list"][j]["uid"] == myUid.ToUpper())
				{
					found = true;
					this.num.text = (j + 1).ToString();
					this.mark.text = jsonData["list"][j]["money"].ToString();
				}
			}
			// If no shown row matched, the rank shows the outside-100 label and the score comes
			// from the reply's "my" field.
			if (!found)
			{
				this.num.text = "100名外";
				this.mark.text = jsonData["my"].ToString();
			}
			this.phbroot.GetComponent<UITable>().Reposition();
		}
		yield return null;
	}

	/// <summary>
	/// Hashes the bytes from Encoding.Default and joins them as two-digit lowercase hex, giving 32
	/// characters. MD5Encrypt32 differs by using UTF-8 and uppercase hex.
	/// </summary>
	public string Getmd5(string str)
	{
		System.Security.Cryptography.MD5 md = System.Security.Cryptography.MD5.Create();
		byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
		byte[] hash = md.ComputeHash(bytes);
		string hex = string.Empty;
		for (int i = 0; i < hash.Length; i++)
		{
			hex += hash[i].ToString("x2");
		}
		return hex;
	}

	public string MD5Encrypt32(string password)
	{
		string hex = string.Empty;
		System.Security.Cryptography.MD5 md = System.Security.Cryptography.MD5.Create();
		byte[] hash = md.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
		for (int i = 0; i < hash.Length; i++)
		{
			hex += hash[i].ToString("X2");
		}
		return hex;
	}

	/// <summary>
	/// Sorts in place by "money", highest first. Each pass walks from the end toward i, moving a
	/// larger later entry forward, and the loop stops early after a pass with no swaps. For money
	/// [3, 5, 1], pass 0 gives [5, 3, 1] and pass 1 makes no swap, so the sort ends there.
	/// </summary>
	public void BubbleSort(JsonData R)
	{
		for (int i = 0; i < R.Count; i++)
		{
			bool swapped = false;
			for (int j = R.Count - 2; j >= i; j--)
			{
				if ((int)R[j + 1]["money"] > (int)R[j]["money"])
				{
					JsonData jsonData = R[j + 1];
					R[j + 1] = R[j];
					R[j] = jsonData;
					swapped = true;
				}
			}
			if (!swapped)
			{
				break;
			}
		}
	}
}
