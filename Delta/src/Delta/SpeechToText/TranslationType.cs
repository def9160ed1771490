namespace Delta.SpeechToText
{
	// 翻訳機能の利用状況(OFF / 英語→日本語 / 日本語→英語)
	public enum TranslationType
	{
		OFF,
		EnToJp,
		JpToEn,
	}
}
