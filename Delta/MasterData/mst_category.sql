-- Item categories: master mst_category (CategoryMaster, downloaded from the server's master data). Table and
-- columns of CategoryRecord; large categories: 1 tips, 2 avatar parts, 3 housing.
CREATE TABLE mst_category (mst_category_id INTEGER PRIMARY KEY NOT NULL, category_large_id INTEGER, category_small_id INTEGER,
  public_grade INTEGER, public_started TEXT, public_ended TEXT, name TEXT, icon_name TEXT, sort INTEGER, delete_flg INTEGER);
INSERT INTO mst_category (mst_category_id, category_large_id, category_small_id, public_grade, public_started, public_ended, name, icon_name, sort, delete_flg) VALUES
(1, 1, 1, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59', 'Tip', 'category_tip', 1, 0),
(2, 2, 1, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59', 'Avatar parts', 'category_avatar_parts', 2, 0),
(3, 3, 1, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59', 'Housing', 'category_housing', 3, 0);
