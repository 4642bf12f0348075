-- Sample rows for trying every job; real rows come from the warehouse's own system.

INSERT INTO users (login, password, name) VALUES
    ('user', encode(sha256(convert_to('user', 'UTF8')), 'hex'), 'Lager Benutzer');
