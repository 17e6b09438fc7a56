-- Log entries read from the systems (events_mast of AMPWebApiContext).
create table if not exists events_mast (
    "SYSTEM_ID" text,
    "SL" integer,
    "SEV" integer,
    "LN" text,
    "MSG" text,
    "TS" text,
    "SYSTEM_NAME" text,
    primary key ("SYSTEM_ID", "SL")
);
