-- Items: master mst_item (ItemMaster, downloaded from the server's master data). Table and columns of ItemRecord;
-- item_category is a mst_category id.
CREATE TABLE mst_item (item_id INTEGER PRIMARY KEY NOT NULL, item_category INTEGER, item_name TEXT, profile TEXT, value INTEGER,
  effect_name TEXT, icon_name TEXT, sort_no INTEGER, public_grade INTEGER, public_started TEXT, public_ended TEXT, rarity INTEGER,
  is_can_present INTEGER, is_can_trade INTEGER, is_can_stall INTEGER, sale_price INTEGER, possess_limit INTEGER);
INSERT INTO mst_item (item_id, item_category, item_name, profile, value, effect_name, icon_name, sort_no, public_grade, public_started,
  public_ended, rarity, is_can_present, is_can_trade, is_can_stall, sale_price, possess_limit) VALUES
(1001, 1, 'Clap', 'A round of applause for the stage.', 100, 'tip_clap', 'tip_clap', 1, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59', 1, 1, 0, 0, 0, 99),
(1002, 1, 'Bouquet', 'Flowers for the performer.', 500, 'tip_bouquet', 'tip_bouquet', 2, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59', 2, 1, 0, 0, 0, 99),
(2001, 2, 'Cap', 'A plain cap for the avatar.', 0, '', 'parts_cap', 1, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59', 1, 0, 1, 1, 10, 1),
(3001, 3, 'Chair', 'A chair for the room.', 0, '', 'housing_chair', 1, 0, '2020-01-01 00:00:00', '2099-12-31 23:59:59', 1, 0, 1, 1, 20, 10);
