-- Colours: master mst_color (ColorMaster, downloaded from the server's master data). Table and columns of
-- ColorRecord; palettes name their base, light and dark colours by id.
CREATE TABLE mst_color (mst_color_id INTEGER PRIMARY KEY NOT NULL, name TEXT, color_code TEXT, public_started TEXT, public_ended TEXT);
INSERT INTO mst_color (mst_color_id, name, color_code, public_started, public_ended) VALUES
(1, 'white', '#FFFFFF', '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(2, 'grey', '#808080', '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(3, 'black', '#000000', '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(4, 'brown', '#8B5A2B', '2020-01-01 00:00:00', '2099-12-31 23:59:59');
