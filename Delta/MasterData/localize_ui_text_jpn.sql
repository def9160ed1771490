-- UI texts in Japanese: master localize_ui_text_jpn (LocalizeUITextMaster, downloaded from the server's master
-- data). Table and columns of LocalizeTextRecord.
CREATE TABLE localize_text (label TEXT PRIMARY KEY NOT NULL, text TEXT);
INSERT INTO localize_text (label, text) VALUES
('text_ui_custom_titlescene_1_3', '新しいバージョンがあります。アップデートしてください。'),
('text_ui_custom_titlescene_2_1', 'メンテナンス'),
('text_ui_custom_titlescene_2_2', 'ただいまメンテナンス中です。{0} ～ {1}'),
('text_ui_custom_titlescene_3_1', 'ダウンロード中'),
('text_ui_custom_titleui_4_1', 'ダウンロード確認：{0}'),
('text_ui_custom_mainscene_3_1', 'データをダウンロードします。');
