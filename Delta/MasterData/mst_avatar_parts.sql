-- Avatar parts: master mst_avatar_parts (AvatarPartsMaster). Table and columns of AvatarPartsRecord: for each
-- gender (0 female, 1 male) one part of each category the default avatar wears (DefaultAvatarCache.GetDefaultData);
-- names are master-text labels (localize_master_text_*).
CREATE TABLE mst_avatar_parts (mst_avatar_parts_id INTEGER PRIMARY KEY NOT NULL, mst_category_id INTEGER, name TEXT, profile TEXT, gender INTEGER, asset_name TEXT, thumbnail_name TEXT, mst_avatar_view_parts_id INTEGER, rarity INTEGER, is_can_present INTEGER, is_can_trade INTEGER, is_can_stall INTEGER, sale_price INTEGER, possess_limit INTEGER, public_started TEXT, public_ended TEXT);
INSERT INTO mst_avatar_parts (mst_avatar_parts_id, mst_category_id, name, profile, gender, asset_name, thumbnail_name, mst_avatar_view_parts_id, rarity, is_can_present, is_can_trade, is_can_stall, sale_price, possess_limit, public_started, public_ended) VALUES
(101, 1001001, 'mst_avatar_parts_name_101', '', 0, 'avatar_parts/female_body', 'thumbnail/avatar_parts/female_body', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(102, 1001003, 'mst_avatar_parts_name_102', '', 0, 'avatar_parts/female_face', 'thumbnail/avatar_parts/female_face', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(103, 1001002, 'mst_avatar_parts_name_103', '', 0, 'avatar_parts/female_hair', 'thumbnail/avatar_parts/female_hair', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(104, 1001004, 'mst_avatar_parts_name_104', '', 0, 'avatar_parts/female_tops', 'thumbnail/avatar_parts/female_tops', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(105, 1001005, 'mst_avatar_parts_name_105', '', 0, 'avatar_parts/female_bottoms', 'thumbnail/avatar_parts/female_bottoms', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(106, 1001007, 'mst_avatar_parts_name_106', '', 0, 'avatar_parts/female_shoes', 'thumbnail/avatar_parts/female_shoes', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(107, 1003006, 'mst_avatar_parts_name_107', '', 0, 'avatar_parts/female_eyebrow', 'thumbnail/avatar_parts/female_eyebrow', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(108, 1003007, 'mst_avatar_parts_name_108', '', 0, 'avatar_parts/female_pupil', 'thumbnail/avatar_parts/female_pupil', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(201, 1001001, 'mst_avatar_parts_name_201', '', 1, 'avatar_parts/male_body', 'thumbnail/avatar_parts/male_body', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(202, 1001003, 'mst_avatar_parts_name_202', '', 1, 'avatar_parts/male_face', 'thumbnail/avatar_parts/male_face', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(203, 1001002, 'mst_avatar_parts_name_203', '', 1, 'avatar_parts/male_hair', 'thumbnail/avatar_parts/male_hair', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(204, 1001004, 'mst_avatar_parts_name_204', '', 1, 'avatar_parts/male_tops', 'thumbnail/avatar_parts/male_tops', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(205, 1001005, 'mst_avatar_parts_name_205', '', 1, 'avatar_parts/male_bottoms', 'thumbnail/avatar_parts/male_bottoms', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(206, 1001007, 'mst_avatar_parts_name_206', '', 1, 'avatar_parts/male_shoes', 'thumbnail/avatar_parts/male_shoes', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(207, 1003006, 'mst_avatar_parts_name_207', '', 1, 'avatar_parts/male_eyebrow', 'thumbnail/avatar_parts/male_eyebrow', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(208, 1003007, 'mst_avatar_parts_name_208', '', 1, 'avatar_parts/male_pupil', 'thumbnail/avatar_parts/male_pupil', 1, 1, 0, 0, 0, 0, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59');
