-- Names in master data in Japanese: master localize_master_text_jpn (LocalizeMasterTextMaster). Table and columns
-- of LocalizeTextRecord; labels are the names in mst_avatar_parts, mst_avatar_parts_skin and mst_avatar_coordinate.
CREATE TABLE localize_text (label TEXT PRIMARY KEY NOT NULL, text TEXT);
INSERT INTO localize_text (label, text) VALUES
('mst_avatar_parts_name_101', '女性の体'),
('mst_avatar_parts_name_102', '女性の顔'),
('mst_avatar_parts_name_103', '女性の髪'),
('mst_avatar_parts_name_104', '女性のトップス'),
('mst_avatar_parts_name_105', '女性のボトムス'),
('mst_avatar_parts_name_106', '女性の靴'),
('mst_avatar_parts_name_107', '女性の眉'),
('mst_avatar_parts_name_108', '女性の瞳'),
('mst_avatar_parts_name_201', '男性の体'),
('mst_avatar_parts_name_202', '男性の顔'),
('mst_avatar_parts_name_203', '男性の髪'),
('mst_avatar_parts_name_204', '男性のトップス'),
('mst_avatar_parts_name_205', '男性のボトムス'),
('mst_avatar_parts_name_206', '男性の靴'),
('mst_avatar_parts_name_207', '男性の眉'),
('mst_avatar_parts_name_208', '男性の瞳'),
('mst_avatar_parts_skin_name_11', '女性の肌'),
('mst_avatar_parts_skin_name_10', '男性の肌'),
('mst_avatar_coordinate_name_1', '女性の基本の服'),
('mst_avatar_coordinate_name_2', '男性の基本の服');
