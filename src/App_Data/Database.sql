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
