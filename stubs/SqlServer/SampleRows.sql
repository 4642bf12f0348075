-- Sample rows for trying every job; real rows come from the warehouse's own system.

INSERT INTO users (login, password, name) VALUES
    ('user', encode(sha256(convert_to('user', 'UTF8')), 'hex'), 'Lager Benutzer');

INSERT INTO articles (code, name, unit_code, ean) VALUES
    ('A1', 'Mineralwasser 1,5 l', 'FL', '5990000000011'),
    ('A2', 'Apfelsaft 1 l', 'FL', '5990000000028'),
    ('A3', 'Kaffee 500 g', 'PK', '5990000000035');

-- R- reserve, K- picking locations
INSERT INTO locations (code, picking) VALUES
    ('R-01', false), ('R-02', false), ('K-01', true), ('K-02', true);

INSERT INTO supplies (code, partner_name) VALUES ('L-2026-001', 'Getränke Nord GmbH');
INSERT INTO supply_items (supply_id, article_id, expired, ordered, received, notes) VALUES
    (1, 1, '2027-06-30', 100, 0, 'Palette 1'),
    (1, 2, NULL, 50, 20, NULL);

-- P1 stored at reserve with no stock of its article at picking (the refill list), P2 unstored, P3 and P4 coffee
-- at a picking and a reserve location
INSERT INTO packages (code, article_id, expired, quantity, location_id) VALUES
    ('P1', 1, '2027-03-31', 40, 1),
    ('P2', 2, NULL, 12, NULL),
    ('P3', 3, '2027-01-15', 30, 3),
    ('P4', 3, '2027-01-15', 60, 2);

INSERT INTO pickings (code, partner_name) VALUES ('K-2026-001', 'Kunde Müller'), ('K-2026-002', 'Kunde Schmidt');
INSERT INTO picking_items (picking_id, package_id, quantity, notes) VALUES
    (1, 3, 5, 'Eilig'),
    (1, 1, 10, NULL),
    (2, 3, 2, NULL);
