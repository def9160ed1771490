-- System texts in Japanese: master localize_system_text_jpn (LocalizeSystemTextMaster, read from StreamingAssets
-- at boot). Table and columns of LocalizeTextRecord.
CREATE TABLE localize_text (label TEXT PRIMARY KEY NOT NULL, text TEXT);
INSERT INTO localize_text (label, text) VALUES
('text_system_common_confirm', '確認'),
('text_system_common_button_ok', 'OK'),
('text_system_common_button_cancel', 'キャンセル'),
('text_system_common_warning', '警告'),
('text_system_common_processing', '処理中です'),
('text_system_common_download_label', 'データのダウンロード'),
('text_system_common_download_text', '追加データをダウンロードします。'),
('text_system_error_common_title', 'エラー'),
('text_system_error_webrequestmanager_1_1', 'サーバーに接続できませんでした。'),
('text_system_error_download_faild', 'ダウンロードに失敗しました'),
('text_system_error_download_app', 'アプリのダウンロードができませんでした。');
