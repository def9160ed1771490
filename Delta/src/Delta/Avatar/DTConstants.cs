using Delta.Network.RealTime;

namespace Delta.Avatar
{
	/// <summary>
	/// アバター関係の定数
	/// </summary>
	public static class DTConstants
	{
		/// <summary>
		/// キャラクターのエンティティ種別(MunObjSync.EntityType と比べる)
		/// </summary>
		public static class EntityTypeChr
		{
			/// <summary>
			/// 乗り物。MunObjSync.ENTITY_TYPE のどの種別とも別の値で、このクライアントが作るエンティティには無い
			/// </summary>
			public const MunObjSync.ENTITY_TYPE VEHICLE = MunObjSync.ENTITY_TYPE.Unknown + 1;
		}
	}
}
