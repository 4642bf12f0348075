-- The warehouse database for PostgreSQL: the tables and the stored procedures that the controllers run through
-- SqlConn, as PL/pgSQL functions with text parameters. Each raises a plain message on failure.

CREATE TABLE users (
    id serial PRIMARY KEY,
    login text NOT NULL UNIQUE,
    password text NOT NULL,             -- sha256 of the password, hex
    name text NOT NULL,
    token text UNIQUE
);

CREATE TABLE articles (
    id serial PRIMARY KEY,
    code text NOT NULL UNIQUE,
    name text NOT NULL,
    unit_code text NOT NULL,
    ean text UNIQUE
);

CREATE TABLE locations (
    id serial PRIMARY KEY,
    code text NOT NULL UNIQUE,
    picking boolean NOT NULL DEFAULT false
);

CREATE TABLE packages (
    id serial PRIMARY KEY,
    code text NOT NULL UNIQUE,
    article_id int NOT NULL REFERENCES articles,
    expired date,
    quantity numeric NOT NULL DEFAULT 0,
    location_id int REFERENCES locations,
    notes text,
    quantity1 numeric,
    location1_id int REFERENCES locations,
    quantity2 numeric,
    location2_id int REFERENCES locations
);

CREATE TABLE supplies (
    id serial PRIMARY KEY,
    code text NOT NULL,
    partner_name text NOT NULL
);

CREATE TABLE supply_items (
    id serial PRIMARY KEY,
    supply_id int NOT NULL REFERENCES supplies,
    article_id int NOT NULL REFERENCES articles,
    expired date,
    ordered numeric NOT NULL,
    received numeric NOT NULL DEFAULT 0,
    notes text
);

CREATE TABLE pickings (
    id serial PRIMARY KEY,
    code text NOT NULL,
    partner_name text NOT NULL,
    closed boolean NOT NULL DEFAULT false
);

CREATE TABLE picking_items (
    id serial PRIMARY KEY,
    picking_id int NOT NULL REFERENCES pickings,
    package_id int NOT NULL REFERENCES packages,
    quantity numeric NOT NULL,
    notes text
);


-- The user whose token it is; every procedure but the login starts with it.
CREATE FUNCTION fnZeusUser(pToken text) RETURNS int AS $$
DECLARE
    uid int;
BEGIN
    SELECT id INTO uid FROM users WHERE token = pToken;
    IF uid IS NULL THEN
        RAISE EXCEPTION 'Unknown token';
    END IF;
    RETURN uid;
END $$ LANGUAGE plpgsql;


-- Gives the user a new token.
CREATE FUNCTION spZeusUserLogin(pLogin text, pPassword text) RETURNS TABLE ("ID" text, "Name" text) AS $$
DECLARE
    u users;
BEGIN
    UPDATE users SET token = gen_random_uuid()::text
     WHERE login = pLogin AND password = encode(sha256(convert_to(pPassword, 'UTF8')), 'hex')
    RETURNING * INTO u;
    IF u.id IS NULL THEN
        RAISE EXCEPTION 'Wrong login or password';
    END IF;
    RETURN QUERY SELECT u.token, u.name;
END $$ LANGUAGE plpgsql;


-- A package as the controllers read it (P).
CREATE VIEW package_rows AS
SELECT p.code AS "Code", a.code AS "ArticleCode", a.name AS "ArticleName", p.expired AS "Expired",
       p.quantity AS "Quantity", l.code AS "LocationCode", a.unit_code AS "UnitCode", p.notes AS "Notes"
  FROM packages p
  JOIN articles a ON a.id = p.article_id
  LEFT JOIN locations l ON l.id = p.location_id;

-- The package of that code; none: error.
CREATE FUNCTION fnZeusPackage(pCode text) RETURNS packages AS $$
DECLARE
    p packages;
BEGIN
    SELECT * INTO p FROM packages WHERE code = pCode;
    IF p.id IS NULL THEN
        RAISE EXCEPTION 'Package % not found', pCode;
    END IF;
    RETURN p;
END $$ LANGUAGE plpgsql;

-- The location of that code; none: error.
CREATE FUNCTION fnZeusLocation(pCode text) RETURNS int AS $$
DECLARE
    lid int;
BEGIN
    SELECT id INTO lid FROM locations WHERE code = pCode;
    IF lid IS NULL THEN
        RAISE EXCEPTION 'Location % not found', pCode;
    END IF;
    RETURN lid;
END $$ LANGUAGE plpgsql;


-- Supplies that still have something to receive.
CREATE FUNCTION dsZeusOpenSupply(pToken text) RETURNS TABLE ("ID" int, "Code" text, "PartnerName" text) AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    RETURN QUERY
    SELECT s.id, s.code, s.partner_name FROM supplies s
     WHERE EXISTS (SELECT 1 FROM supply_items i WHERE i.supply_id = s.id AND i.received < i.ordered)
     ORDER BY s.id;
END $$ LANGUAGE plpgsql;

-- Items of those supplies that still have something to receive; Quantity = ordered less received.
CREATE FUNCTION dsZeusOpenSupplyItem(pToken text) RETURNS TABLE ("ID" int, "ArticleCode" text, "ArticleName" text,
    "Expired" date, "Quantity" numeric, "UnitCode" text, "Notes" text) AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    RETURN QUERY
    SELECT i.id, a.code, a.name, i.expired, i.ordered - i.received, a.unit_code, i.notes
      FROM supply_items i JOIN articles a ON a.id = i.article_id
     WHERE i.received < i.ordered
     ORDER BY i.supply_id, i.id;
END $$ LANGUAGE plpgsql;

-- A new package with no location: of a supply item (its article and expiry, and received on it), or of the article
-- whose EAN it is (received on the supply's first item of that article with something left, when a supply is given).
CREATE FUNCTION spZeusPackageReceive(pToken text, pSupplyID text, pCode text, pEan text, pQuantity text,
    pSupplyItemID text) RETURNS SETOF package_rows AS $$
DECLARE
    q numeric := pQuantity::numeric;
    item supply_items;
    art int;
BEGIN
    PERFORM fnZeusUser(pToken);
    IF q <= 0 THEN
        RAISE EXCEPTION 'Quantity must be above 0';
    END IF;
    IF EXISTS (SELECT 1 FROM packages WHERE code = pCode) THEN
        RAISE EXCEPTION 'Package % is in use', pCode;
    END IF;
    IF pSupplyItemID::int <> 0 THEN
        SELECT * INTO item FROM supply_items WHERE id = pSupplyItemID::int;
        IF item.id IS NULL THEN
            RAISE EXCEPTION 'Supply item % not found', pSupplyItemID;
        END IF;
        art := item.article_id;
    ELSE
        SELECT id INTO art FROM articles WHERE ean = pEan;
        IF art IS NULL THEN
            RAISE EXCEPTION 'EAN % not found', pEan;
        END IF;
        IF pSupplyID::int <> 0 THEN
            IF NOT EXISTS (SELECT 1 FROM supplies WHERE id = pSupplyID::int) THEN
                RAISE EXCEPTION 'Supply % not found', pSupplyID;
            END IF;
            SELECT * INTO item FROM supply_items
             WHERE supply_id = pSupplyID::int AND article_id = art AND received < ordered
             ORDER BY id LIMIT 1;
            IF item.id IS NULL THEN
                RAISE EXCEPTION 'Supply % has nothing left to receive of EAN %', pSupplyID, pEan;
            END IF;
        END IF;
    END IF;
    IF item.id IS NOT NULL THEN
        UPDATE supply_items SET received = received + q WHERE id = item.id;
    END IF;
    INSERT INTO packages (code, article_id, expired, quantity)
    VALUES (pCode, art, CASE WHEN pSupplyItemID::int <> 0 THEN item.expired END, q);
    RETURN QUERY SELECT * FROM package_rows WHERE "Code" = pCode;
END $$ LANGUAGE plpgsql;

-- Puts the package at the location.
CREATE FUNCTION spZeusPackageStore(pToken text, pCode text, pLocation text) RETURNS SETOF package_rows AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    UPDATE packages SET location_id = fnZeusLocation(pLocation) WHERE id = (fnZeusPackage(pCode)).id;
    RETURN QUERY SELECT * FROM package_rows WHERE "Code" = pCode;
END $$ LANGUAGE plpgsql;

CREATE FUNCTION dsZeusPackageInfo(pToken text, pCode text) RETURNS SETOF package_rows AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    PERFORM fnZeusPackage(pCode);
    RETURN QUERY SELECT * FROM package_rows WHERE "Code" = pCode;
END $$ LANGUAGE plpgsql;

-- Packages with no location and a quantity above 0.
CREATE FUNCTION dsZeusPackageUnstored(pToken text) RETURNS SETOF package_rows AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    RETURN QUERY SELECT * FROM package_rows WHERE "LocationCode" IS NULL AND "Quantity" > 0 ORDER BY "Code";
END $$ LANGUAGE plpgsql;

-- A return into the package: type 1 a customer return, 2 another. It goes back on the unstored list.
CREATE FUNCTION spZeusPackageReturn(pToken text, pType text, pCode text, pQuantity text)
    RETURNS SETOF package_rows AS $$
DECLARE
    q numeric := pQuantity::numeric;
BEGIN
    PERFORM fnZeusUser(pToken);
    IF pType IS DISTINCT FROM '1' AND pType IS DISTINCT FROM '2' THEN
        RAISE EXCEPTION 'Return type % unknown', pType;
    END IF;
    IF q <= 0 THEN
        RAISE EXCEPTION 'Quantity must be above 0';
    END IF;
    UPDATE packages SET quantity = quantity + q, location_id = NULL,
                        notes = CASE pType WHEN '1' THEN 'Return' ELSE 'Other' END
     WHERE id = (fnZeusPackage(pCode)).id;
    RETURN QUERY SELECT * FROM package_rows WHERE "Code" = pCode;
END $$ LANGUAGE plpgsql;

-- Packages at reserve locations whose article has no stock at any picking location.
CREATE FUNCTION dsZeusPackageRefill(pToken text) RETURNS SETOF package_rows AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    RETURN QUERY
    SELECT r.* FROM packages p
      JOIN locations l ON l.id = p.location_id AND NOT l.picking
      JOIN package_rows r ON r."Code" = p.code
     WHERE p.quantity > 0
       AND NOT EXISTS (SELECT 1 FROM packages s JOIN locations sl ON sl.id = s.location_id AND sl.picking
                        WHERE s.article_id = p.article_id AND s.quantity > 0)
     ORDER BY p.code;
END $$ LANGUAGE plpgsql;


-- Count pType (1 or 2) of the package: pQuantity (0 and above) counted at pLocation. Returns the package with the
-- counted quantity and location.
CREATE FUNCTION spZeusInventoryAdd(pToken text, pCode text, pLocation text, pQuantity text, pType text)
    RETURNS SETOF package_rows AS $$
DECLARE
    q numeric := pQuantity::numeric;
    pid int;
    lid int;
BEGIN
    PERFORM fnZeusUser(pToken);
    IF pType IS DISTINCT FROM '1' AND pType IS DISTINCT FROM '2' THEN
        RAISE EXCEPTION 'Count type % unknown', pType;
    END IF;
    IF q < 0 THEN
        RAISE EXCEPTION 'Quantity must be 0 or above';
    END IF;
    pid := (fnZeusPackage(pCode)).id;
    lid := fnZeusLocation(pLocation);
    IF pType = '1' THEN
        UPDATE packages SET quantity1 = q, location1_id = lid WHERE id = pid;
    ELSE
        UPDATE packages SET quantity2 = q, location2_id = lid WHERE id = pid;
    END IF;
    RETURN QUERY
    SELECT r."Code", r."ArticleCode", r."ArticleName", r."Expired", q, l.code, r."UnitCode", r."Notes"
      FROM package_rows r, locations l WHERE r."Code" = pCode AND l.id = lid;
END $$ LANGUAGE plpgsql;

-- As spZeusInventoryAdd for a scanned EAN of the package's article: pQuantity is added to what the count holds
-- (spZeusInventoryAdd checks the type).
CREATE FUNCTION spZeusInventoryEan(pToken text, pCode text, pLocation text, pEan text, pQuantity text, pType text)
    RETURNS SETOF package_rows AS $$
DECLARE
    q numeric := pQuantity::numeric;
    p packages;
BEGIN
    PERFORM fnZeusUser(pToken);
    IF q < 0 THEN
        RAISE EXCEPTION 'Quantity must be 0 or above';
    END IF;
    p := fnZeusPackage(pCode);
    IF NOT EXISTS (SELECT 1 FROM articles WHERE id = p.article_id AND ean = pEan) THEN
        RAISE EXCEPTION 'EAN % is not the article of package %', pEan, pCode;
    END IF;
    RETURN QUERY SELECT * FROM spZeusInventoryAdd(pToken, pCode, pLocation,
        (coalesce(CASE pType WHEN '1' THEN p.quantity1 ELSE p.quantity2 END, 0) + q)::text, pType);
END $$ LANGUAGE plpgsql;

-- The package with both counts, NULL where not counted.
CREATE FUNCTION dsZeusPackageInventoryInfo(pToken text, pCode text) RETURNS TABLE ("Code" text, "ArticleCode" text,
    "ArticleName" text, "Expired" date, "Quantity1" numeric, "Location1" text, "Quantity2" numeric, "Location2" text,
    "UnitCode" text, "Notes" text) AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    PERFORM fnZeusPackage(pCode);
    RETURN QUERY
    SELECT p.code, a.code, a.name, p.expired, p.quantity1, l1.code, p.quantity2, l2.code, a.unit_code, p.notes
      FROM packages p
      JOIN articles a ON a.id = p.article_id
      LEFT JOIN locations l1 ON l1.id = p.location1_id
      LEFT JOIN locations l2 ON l2.id = p.location2_id
     WHERE p.code = pCode;
END $$ LANGUAGE plpgsql;


-- Picking orders not closed.
CREATE FUNCTION dsZeusOpenPicking(pToken text) RETURNS TABLE ("ID" int, "Code" text, "PartnerName" text) AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    RETURN QUERY SELECT o.id, o.code, o.partner_name FROM pickings o WHERE NOT o.closed ORDER BY o.id;
END $$ LANGUAGE plpgsql;

-- The oldest open picking order, a row an item: the package to pick from with the item's quantity and notes.
CREATE FUNCTION dsZeusPickingList(pToken text) RETURNS TABLE ("ID" int, "PartnerName" text, "ItemID" int,
    "Code" text, "ArticleCode" text, "ArticleName" text, "Expired" date, "Quantity" numeric, "LocationCode" text,
    "UnitCode" text, "Notes" text) AS $$
BEGIN
    PERFORM fnZeusUser(pToken);
    RETURN QUERY
    SELECT o.id, o.partner_name, i.id, r."Code", r."ArticleCode", r."ArticleName", r."Expired", i.quantity,
           r."LocationCode", r."UnitCode", i.notes
      FROM pickings o
      JOIN picking_items i ON i.picking_id = o.id
      JOIN packages p ON p.id = i.package_id
      JOIN package_rows r ON r."Code" = p.code
     WHERE o.id = (SELECT min(id) FROM pickings WHERE NOT closed)
     ORDER BY i.id;
END $$ LANGUAGE plpgsql;

-- Sets the quantity of an item of an open order.
CREATE FUNCTION spZeusPickingQuantity(pToken text, pItemID text, pQuantity text) RETURNS void AS $$
DECLARE
    q numeric := pQuantity::numeric;
BEGIN
    PERFORM fnZeusUser(pToken);
    IF q < 0 THEN
        RAISE EXCEPTION 'Quantity must be 0 or above';
    END IF;
    UPDATE picking_items i SET quantity = q
      FROM pickings o
     WHERE i.id = pItemID::int AND o.id = i.picking_id AND NOT o.closed;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Picking item % not found', pItemID;
    END IF;
END $$ LANGUAGE plpgsql;

-- Takes each item's quantity off its package and closes the order; more than a package holds: nothing is taken.
CREATE FUNCTION spZeusPickingClose(pToken text, pID text) RETURNS void AS $$
DECLARE
    short record;
BEGIN
    PERFORM fnZeusUser(pToken);
    IF NOT EXISTS (SELECT 1 FROM pickings WHERE id = pID::int AND NOT closed) THEN
        RAISE EXCEPTION 'Picking % not found', pID;
    END IF;
    SELECT p.code, p.quantity, s.quantity AS picked INTO short
      FROM (SELECT package_id, sum(quantity) AS quantity FROM picking_items WHERE picking_id = pID::int
             GROUP BY package_id) s
      JOIN packages p ON p.id = s.package_id
     WHERE s.quantity > p.quantity
     LIMIT 1;
    IF FOUND THEN
        RAISE EXCEPTION 'Package % holds %, less than %', short.code, short.quantity, short.picked;
    END IF;
    UPDATE packages p SET quantity = p.quantity - s.quantity
      FROM (SELECT package_id, sum(quantity) AS quantity FROM picking_items WHERE picking_id = pID::int
             GROUP BY package_id) s
     WHERE p.id = s.package_id;
    UPDATE pickings SET closed = true WHERE id = pID::int;
END $$ LANGUAGE plpgsql;

-- Picking without a list: pQuantity 0 means all the package holds. pPickingID 0 takes it off the package at once;
-- else the package and quantity are added to that open order as an item. Returns the package with the quantity picked.
CREATE FUNCTION spZeusPickingAdHoc(pToken text, pPickingID text, pCode text, pQuantity text)
    RETURNS SETOF package_rows AS $$
DECLARE
    q numeric := pQuantity::numeric;
    p packages;
BEGIN
    PERFORM fnZeusUser(pToken);
    IF q < 0 THEN
        RAISE EXCEPTION 'Quantity must be 0 or above';
    END IF;
    p := fnZeusPackage(pCode);
    IF q = 0 THEN
        q := p.quantity;
    END IF;
    IF q > p.quantity THEN
        RAISE EXCEPTION 'Package % holds %, less than %', pCode, p.quantity, q;
    END IF;
    IF pPickingID::int = 0 THEN
        UPDATE packages SET quantity = quantity - q WHERE id = p.id;
    ELSE
        IF NOT EXISTS (SELECT 1 FROM pickings WHERE id = pPickingID::int AND NOT closed) THEN
            RAISE EXCEPTION 'Picking % not found', pPickingID;
        END IF;
        INSERT INTO picking_items (picking_id, package_id, quantity) VALUES (pPickingID::int, p.id, q);
    END IF;
    RETURN QUERY
    SELECT r."Code", r."ArticleCode", r."ArticleName", r."Expired", q, r."LocationCode", r."UnitCode", r."Notes"
      FROM package_rows r WHERE r."Code" = pCode;
END $$ LANGUAGE plpgsql;
