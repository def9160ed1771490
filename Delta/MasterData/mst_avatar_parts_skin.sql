-- Avatar skins: master mst_avatar_parts_skin (AvatarSkinPartsMaster). Table and columns of AvatarSkinPartsRecord;
-- here gender 0 is male and 1 female (the reverse of mst_avatar_parts).
CREATE TABLE mst_avatar_parts_skin (mst_avatar_parts_skin_id INTEGER PRIMARY KEY NOT NULL, name TEXT, profile TEXT, gender INTEGER, face_texture_name TEXT, body_texture_name TEXT, mst_color_palette_id INTEGER, public_started TEXT, public_ended TEXT);
INSERT INTO mst_avatar_parts_skin (mst_avatar_parts_skin_id, name, profile, gender, face_texture_name, body_texture_name, mst_color_palette_id, public_started, public_ended) VALUES
(11, 'mst_avatar_parts_skin_name_11', '', 1, 'skin/female_face', 'skin/female_body', 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(10, 'mst_avatar_parts_skin_name_10', '', 0, 'skin/male_face', 'skin/male_body', 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59');
