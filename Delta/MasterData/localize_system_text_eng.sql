-- System texts in English: master localize_system_text_eng (LocalizeSystemTextMaster, read from StreamingAssets
-- at boot). Table and columns of LocalizeTextRecord.
CREATE TABLE localize_text (label TEXT PRIMARY KEY NOT NULL, text TEXT);
INSERT INTO localize_text (label, text) VALUES
('text_system_common_confirm', 'Confirm'),
('text_system_common_button_ok', 'OK'),
('text_system_common_button_cancel', 'Cancel'),
('text_system_common_warning', 'Warning'),
('text_system_common_processing', 'Processing'),
('text_system_common_download_label', 'Data download'),
('text_system_common_download_text', 'Additional data will be downloaded.'),
('text_system_error_common_title', 'Error'),
('text_system_error_webrequestmanager_1_1', 'Could not connect to the server.'),
('text_system_error_download_faild', 'Download failed'),
('text_system_error_download_app', 'The app could not be downloaded.');
