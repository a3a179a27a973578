CREATE TABLE users (
    userid INTEGER PRIMARY KEY,
    username TEXT NOT NULL,
    password TEXT NOT NULL,
    email_id TEXT,
    user_role TEXT NOT NULL, -- 'seller' or 'buyer'
    status TEXT NOT NULL DEFAULT 'active', -- 'active' or 'blocked'
    profile_image TEXT,
    seq_que TEXT,
    seq_ans TEXT
);
CREATE TABLE property (
    property_id INTEGER PRIMARY KEY,
    userid INTEGER REFERENCES users (userid), -- the seller
    title TEXT,
    city TEXT,
    price NUMERIC
);
