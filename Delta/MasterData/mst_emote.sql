-- Emotes and poses: master mst_emote (EmoteMaster, downloaded from the server's master data). Table and
-- columns of EmoteMasterRecord; ids 1900001.. are emotes, 1910001.. and 1930001.. voice emotes (played while the
-- user speaks, Pike's the latter), 1940001.. poses (EmoteMasterData.DataCheck).
CREATE TABLE mst_emote (emote_id INTEGER PRIMARY KEY NOT NULL, name TEXT, icon_name TEXT, asset_bundle_name TEXT,
  motion_name TEXT, effect_name TEXT, is_use_free INTEGER, is_on_chair INTEGER, effect_end_time REAL, sort_no INTEGER,
  public_started TEXT, public_ended TEXT);
INSERT INTO mst_emote (emote_id, name, icon_name, asset_bundle_name, motion_name, effect_name, is_use_free, is_on_chair,
  effect_end_time, sort_no, public_started, public_ended) VALUES
(1900001, 'text_system_emote_01', 'icon_emote_01', 'emote_01', 'emote_01', '', 1, 0, 3.0, 1, '', ''),
(1900002, 'text_system_emote_02', 'icon_emote_02', 'emote_02', 'emote_02', '', 1, 1, 3.0, 2, '', ''),
(1900006, 'text_system_emote_06', 'icon_emote_06', 'emote_06', 'emote_06', '', 1, 0, 3.0, 6, '', ''),
(1900007, 'text_system_emote_07', 'icon_emote_07', 'emote_07', 'emote_07', '', 1, 0, 3.0, 7, '', ''),
(1900009, 'text_system_emote_09', 'icon_emote_09', 'emote_09', 'emote_09', '', 1, 0, 2.0, 9, '', ''),
(1910001, 'text_system_voice_01', 'icon_voice_01', 'voice_01', 'voice_01', '', 1, 0, 2.0, 1, '', ''),
(1930001, 'text_system_voice_01', 'icon_voice_01', 'voice_01', 'voice_01', '', 1, 0, 2.0, 1, '', ''),
(1940001, 'text_system_pose_01', 'icon_pose_01', 'pose_01', 'pose_01', '', 1, 0, 0.0, 1, '', ''),
(1940002, 'text_system_pose_02', 'icon_pose_02', 'pose_02', 'pose_02', '', 1, 0, 0.0, 2, '', '');
