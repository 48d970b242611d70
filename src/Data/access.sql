-- Access table: which role may execute which method
CREATE TABLE access (
    role TEXT NOT NULL,
    method TEXT NOT NULL,
    PRIMARY KEY (role, method)
);
