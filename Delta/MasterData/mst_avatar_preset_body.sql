-- Body presets: master mst_avatar_preset_body (AvatarPresetBodyMaster). Table and columns of
-- AvatarPresetBodyRecord: the plain body (every size 0) for each gender.
CREATE TABLE mst_avatar_preset_body (mst_avatar_preset_body_id INTEGER PRIMARY KEY NOT NULL, thumbnail_name TEXT, gender INTEGER, head_size INTEGER, around_the_chest INTEGER, bust INTEGER, waist INTEGER, arm_length INTEGER, arm_thickness INTEGER, torso_length INTEGER, sholder_width INTEGER, hip_size INTEGER, pelvic_width INTEGER, foot_length INTEGER, foot_thickness INTEGER, public_started TEXT, public_ended TEXT);
INSERT INTO mst_avatar_preset_body (mst_avatar_preset_body_id, thumbnail_name, gender, head_size, around_the_chest, bust, waist, arm_length, arm_thickness, torso_length, sholder_width, hip_size, pelvic_width, foot_length, foot_thickness, public_started, public_ended) VALUES
(1, 'thumbnail/preset_body/female', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(2, 'thumbnail/preset_body/male', 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59');
