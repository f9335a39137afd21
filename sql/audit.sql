-- The audit trail written by the ContentAuditing module, one row per CMS change event.

create table if not exists Audit (
    AuditId serial primary key,
    AuditTime timestamp not null default now(),
    ActionType varchar(50),
    ActionPrePost varchar(5),
    CmsUser varchar(50),
    RemoteAddr varchar(50),
    RemoteHost varchar(50),
    ChannelPath varchar(511),
    ChannelGuid uuid,
    Posting varchar(511),
    PostingGuid uuid,
    PlaceholderName varchar(255),
    PlaceholderContent text,
    PropertyName varchar(255),
    PropertyValue varchar(255)
);

create or replace function AuditEvent(ActionType varchar, RemoteAddr varchar, RemoteHost varchar,
    CmsUser varchar, ActionPrePost varchar, ChannelPath varchar default null, ChannelGuid uuid default null,
    Posting varchar default null, PostingGuid uuid default null, PlaceholderName varchar default null,
    PlaceholderContent text default null, PropertyName varchar default null, PropertyValue varchar default null)
returns integer language sql as $$
    insert into Audit (ActionType, RemoteAddr, RemoteHost, CmsUser, ActionPrePost, ChannelPath, ChannelGuid,
        Posting, PostingGuid, PlaceholderName, PlaceholderContent, PropertyName, PropertyValue)
    values ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13);
    select 0
$$;
