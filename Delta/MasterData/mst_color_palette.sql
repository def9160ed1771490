-- Colour palettes: master mst_color_palette (ColorPaletteMaster). Table and columns of ColorPaletteRecord: one
-- palette for each category the default avatar colours (DefaultAvatarCache.GetDefaultData), colours from mst_color.
CREATE TABLE mst_color_palette (mst_color_palette_id INTEGER PRIMARY KEY NOT NULL, mst_category_id INTEGER, mst_base_color_id INTEGER, mst_light_color_id INTEGER, mst_dark_color_id INTEGER, public_started TEXT, public_ended TEXT);
INSERT INTO mst_color_palette (mst_color_palette_id, mst_category_id, mst_base_color_id, mst_light_color_id, mst_dark_color_id, public_started, public_ended) VALUES
(1, 1001002, 4, 1, 3, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(2, 1001004, 2, 1, 3, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(3, 1001005, 2, 1, 3, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(4, 1001007, 3, 1, 3, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(5, 1003006, 4, 1, 3, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(6, 1003007, 4, 1, 3, '2020-01-01 00:00:00', '2099-12-31 23:59:59'),
(7, 1002002, 3, 1, 3, '2020-01-01 00:00:00', '2099-12-31 23:59:59');
