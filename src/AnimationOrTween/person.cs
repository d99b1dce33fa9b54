/*
 * Declares MonoBehaviour data holders and NGUI's animation enums. person has only get/set
 * properties over private fields, with no logic of its own. start finds it on the object tagged
 * "model" and reads Gameid, Pan, Point, Kjlist, Login and Adurl from it, while server replies
 * overwrite Point and Kjlist. prize and saleid each wrap a single int Id. In the first two enums
 * the opening member is -1, so the members after it are 0 and 1.
 */
using LitJson;
using UnityEngine;

public class person : MonoBehaviour
{
	public int Point
	{
		get
		{
			return this.point;
		}
		set
		{
			this.point = value;
		}
	}

	public string Uid
	{
		get
		{
			return this.uid;
		}
		set
		{
			this.uid = value;
		}
	}

	public string Nick
	{
		get
		{
			return this.nick;
		}
		set
		{
			this.nick = value;
		}
	}

	/// <summary>
	/// Indexed by item 0 to 4. start turns each element into a string and uses it as the level key
	/// into its own table, and treats "20" as the top level.
	/// </summary>
	public JsonData Kjlist
	{
		get
		{
			return this.kjlist;
		}
		set
		{
			this.kjlist = value;
		}
	}

	public int Login
	{
		get
		{
			return this.login;
		}
		set
		{
			this.login = value;
		}
	}

	public string Adurl
	{
		get
		{
			return this.adurl;
		}
		set
		{
			this.adurl = value;
		}
	}

	public string Appleurl
	{
		get
		{
			return this.appleurl;
		}
		set
		{
			this.appleurl = value;
		}
	}

	public string Gameid
	{
		get
		{
			return this.gameid;
		}
		set
		{
			this.gameid = value;
		}
	}

	public int Xinshou
	{
		get
		{
			return this.xinshou;
		}
		set
		{
			this.xinshou = value;
		}
	}

	public int Pan
	{
		get
		{
			return this.pan;
		}
		set
		{
			this.pan = value;
		}
	}

	private int point;

	private JsonData kjlist;

	private int login;

	private string adurl;

	private string appleurl;

	/// <summary>
	/// Uid, Nick and Gameid start as empty strings, while kjlist, adurl and appleurl start null
	/// until assigned.
	/// </summary>
	private string uid = string.Empty;

	private string nick = string.Empty;

	private string gameid = string.Empty;

	private int xinshou;

	private int pan;
}

public class prize : MonoBehaviour
{
	public int Id
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	private int id;
}

public class saleid : MonoBehaviour
{
	public int Id
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	private int id;
}

namespace AnimationOrTween
{
	[DoNotObfuscateNGUI]
	public enum Direction
	{
		Reverse = -1,
		Toggle,
		Forward
	}

	[DoNotObfuscateNGUI]
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable,
		DisableAfterForward
	}

	[DoNotObfuscateNGUI]
	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
		IgnoreDisabledState
	}

	[DoNotObfuscateNGUI]
	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse
	}
}
