using LitJson;

// The upgrade table: five upgrades, each with its text and, for levels 1 to 20, its cost and value.
public class Modle
{
	public JsonData kjlistmodel = new JsonData();

	public Modle()
	{
		string[] des = { "速度+", "力量+", "生命+", "金币+", "时间+" };
		for (int k = 0; k < 5; k++)
		{
			JsonData kj = new JsonData();
			kj["des"] = des[k];
			for (int level = 1; level <= 20; level++)
			{
				JsonData row = new JsonData();
				row["cost"] = 300 * (k + 1) * level;
				row["num"] = (k + 1) * level;
				kj[level.ToString()] = row;
			}
			this.kjlistmodel.Add(kj);
		}
	}
}
