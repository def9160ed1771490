-- UI texts in English: master localize_ui_text_eng (LocalizeUITextMaster, downloaded from the server's master
-- data). Table and columns of LocalizeTextRecord.
CREATE TABLE localize_text (label TEXT PRIMARY KEY NOT NULL, text TEXT);
INSERT INTO localize_text (label, text) VALUES
('text_ui_custom_titlescene_1_3', 'A new version is available. Please update.'),
('text_ui_custom_titlescene_2_1', 'Maintenance'),
('text_ui_custom_titlescene_2_2', 'The service is under maintenance. {0} - {1}'),
('text_ui_custom_titlescene_3_1', 'Downloading'),
('text_ui_custom_titleui_4_1', 'Download confirmation: {0}'),
('text_ui_custom_mainscene_3_1', 'Data will be downloaded.');
