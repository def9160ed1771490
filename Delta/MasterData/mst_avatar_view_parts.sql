-- Parts shown with a worn part: master mst_avatar_view_parts (AvatarViewPartsMaster). Table and columns of
-- AvatarViewPartsRecord: 1 shows everything, 2 hides the hair (a hat).
CREATE TABLE mst_avatar_view_parts (mst_avatar_view_parts_id INTEGER PRIMARY KEY NOT NULL, view_parts_hair INTEGER, view_parts_face INTEGER, view_parts_tops INTEGER, view_parts_bottoms INTEGER, view_parts_socks INTEGER, view_parts_shoes INTEGER, public_started TEXT, public_ended TEXT);
INSERT INTO mst_avatar_view_parts (mst_avatar_view_parts_id, view_parts_hair, view_parts_face, view_parts_tops, view_parts_bottoms, view_parts_socks, view_parts_shoes, public_started, public_ended) VALUES
(1, 1, 1, 1, 1, 1, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(2, 0, 1, 1, 1, 1, 1, '2020-01-01 00:00:00', '2099-12-31 23:59:59');
