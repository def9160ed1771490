/*
 * Declares only the data class for a question-box post; it is marked Serializable so JsonUtility
 * can convert it.
 */
using System;

namespace Delta.Network.Container
{
	/// <summary>
	/// 質問箱への送信
	/// </summary>
	public class QuestionPostContainer
	{
		/// <summary>
		/// 送信者の情報(フォームの初期値)
		/// </summary>
		[Serializable]
		public class QuestionData
		{
			public string name;
			public string mail;
			public string company;
			public string department;
			public string position;
		}
	}
}
