-- Names in master data in English: master localize_master_text_eng (LocalizeMasterTextMaster). Table and columns
-- of LocalizeTextRecord; labels are the names in mst_avatar_parts, mst_avatar_parts_skin and mst_avatar_coordinate.
CREATE TABLE localize_text (label TEXT PRIMARY KEY NOT NULL, text TEXT);
INSERT INTO localize_text (label, text) VALUES
('mst_avatar_parts_name_101', 'Female body'),
('mst_avatar_parts_name_102', 'Female face'),
('mst_avatar_parts_name_103', 'Female hair'),
('mst_avatar_parts_name_104', 'Female tops'),
('mst_avatar_parts_name_105', 'Female bottoms'),
('mst_avatar_parts_name_106', 'Female shoes'),
('mst_avatar_parts_name_107', 'Female eyebrow'),
('mst_avatar_parts_name_108', 'Female pupil'),
('mst_avatar_parts_name_201', 'Male body'),
('mst_avatar_parts_name_202', 'Male face'),
('mst_avatar_parts_name_203', 'Male hair'),
('mst_avatar_parts_name_204', 'Male tops'),
('mst_avatar_parts_name_205', 'Male bottoms'),
('mst_avatar_parts_name_206', 'Male shoes'),
('mst_avatar_parts_name_207', 'Male eyebrow'),
('mst_avatar_parts_name_208', 'Male pupil'),
('mst_avatar_parts_skin_name_11', 'Female skin'),
('mst_avatar_parts_skin_name_10', 'Male skin'),
('mst_avatar_coordinate_name_1', 'Female basic outfit'),
('mst_avatar_coordinate_name_2', 'Male basic outfit');
