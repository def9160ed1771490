namespace Delta
{
	namespace Ui
	{
		namespace GameMenu
		{
			/// <summary>
			/// Serialized name-card trade record; closeFlag, waittime and action belong to the
			/// card that shows it and are not sent.
			/// </summary>
			[System.Serializable]
			public class NameCardTradeLogInfo
			{
				public string to_uuid = "";
				public string to_name = "";

				public string msg = "";

				[System.NonSerialized]
				public bool closeFlag = false;
				[System.NonSerialized]
				public float waittime = 0f;
				[System.NonSerialized]
				public System.Action action = null;
			}
		}
	}
}
