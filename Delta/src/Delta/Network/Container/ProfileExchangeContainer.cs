/*
 * Declares reply types only: the questionnaire answer of a business-card exchange, which arrives
 * as one exchangeInfo string, and the business-info edit reply, which reads only BaseResponse. It
 * also defines QuestionnaireRequestStatus, whose single value ERROR is -1.
 */
using System;

namespace Delta.Network.Container
{
	/// <summary>
	/// 名刺交換のアンケート回答(/profile/exchange/detail)
	/// </summary>
	public class ProfileExchangeContainer
	{
		[Serializable]
		public class LoadResponse : BaseResponse
		{
			public ExchangeData __dat;
		}

		[Serializable]
		public class ExchangeData
		{
			public string exchangeInfo;		//!< アンケート回答
		}
	}

	/// <summary>
	/// アンケート回答の取得状態(UserInfoManager.getQuestionnaireEventID にイベントIDの代わりに入る)
	/// </summary>
	public enum QuestionnaireRequestStatus
	{
		ERROR = -1,
	}

	/// <summary>
	/// 名刺(ビジネス情報)の編集(/profile/business_info/edit)
	/// </summary>
	public class ProfileBussinessInfoEditContainer
	{
		[Serializable]
		public class LoadResponse : BaseResponse
		{
		}
	}
}
