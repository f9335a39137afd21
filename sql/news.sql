-- News promotion: the stories promoted to the home page and to their section pages, and the
-- ones an approver has selected, with the stored procedures that dalbeDor's NewsData calls.
-- Posting and channel GUIDs are stored without braces.

create table if not exists HomePosting (
    guidPosting varchar(38) primary key,
    navtype integer not null,
    dtStart timestamp,
    dtEnd timestamp,
    dtCreated timestamp,
    bSelected integer not null default 0
);

create table if not exists SectionPosting (
    guidPosting varchar(38) primary key,
    guidChannel varchar(38) not null,
    navtype integer not null,
    dtStart timestamp,
    dtEnd timestamp,
    dtCreated timestamp,
    bSelected integer not null default 0
);

create or replace function news_guid(guid varchar) returns varchar
language sql immutable as $$ select upper(btrim(coalesce(guid, ''), '{}')) $$;

create or replace function news_home_xml(h HomePosting) returns xml
language sql immutable as $$
    select xmlelement(name "NewsPosting", xmlattributes(h.guidPosting as "guidPosting",
        h.navtype as "navtype", h.bSelected as "bSelected", h.dtCreated as "dtCreated"))
$$;

create or replace function news_section_xml(s SectionPosting) returns xml
language sql immutable as $$
    select xmlelement(name "NewsPosting", xmlattributes(s.guidPosting as "guidPosting",
        s.guidChannel as "guidChannel", s.navtype as "navtype", s.bSelected as "bSelected",
        s.dtCreated as "dtCreated"))
$$;

create or replace function SetHomePosting(guidPosting varchar, navtype integer, dtStart timestamp,
    dtEnd timestamp, dtCreated timestamp)
returns integer language sql as $$
    insert into HomePosting (guidPosting, navtype, dtStart, dtEnd, dtCreated)
    values (news_guid($1), $2, $3, $4, $5)
    on conflict (guidPosting) do update set navtype = excluded.navtype, dtStart = excluded.dtStart,
        dtEnd = excluded.dtEnd, dtCreated = excluded.dtCreated;
    select 0
$$;

create or replace function SetSectionPosting(guidPosting varchar, guidChannel varchar, navtype integer,
    dtStart timestamp, dtEnd timestamp, dtCreated timestamp)
returns integer language sql as $$
    insert into SectionPosting (guidPosting, guidChannel, navtype, dtStart, dtEnd, dtCreated)
    values (news_guid($1), news_guid($2), $3, $4, $5, $6)
    on conflict (guidPosting) do update set guidChannel = excluded.guidChannel, navtype = excluded.navtype,
        dtStart = excluded.dtStart, dtEnd = excluded.dtEnd, dtCreated = excluded.dtCreated;
    select 0
$$;

create or replace function DeleteHomePosting(guidPosting varchar)
returns integer language sql as $$
    delete from HomePosting where HomePosting.guidPosting = news_guid($1);
    select 0
$$;

create or replace function DeleteSectionPosting(guidPosting varchar)
returns integer language sql as $$
    delete from SectionPosting where SectionPosting.guidPosting = news_guid($1);
    select 0
$$;

-- The selected stories, newest first
create or replace function FindPresentationHomePostings()
returns setof xml language sql as $$
    select news_home_xml(h) from HomePosting h where h.bSelected = 1
    order by h.dtCreated desc nulls last, h.guidPosting
$$;

create or replace function FindPresentationSectionPostings(guidChannel varchar)
returns setof xml language sql as $$
    select news_section_xml(s) from SectionPosting s
    where s.guidChannel = news_guid($1) and s.bSelected = 1
    order by s.dtCreated desc nulls last, s.guidPosting
$$;

-- Every candidate story, newest first
create or replace function FindAuthorHomePostings()
returns setof xml language sql as $$
    select news_home_xml(h) from HomePosting h order by h.dtCreated desc nulls last, h.guidPosting
$$;

create or replace function FindAuthorSectionPostings(guidChannel varchar)
returns setof xml language sql as $$
    select news_section_xml(s) from SectionPosting s where s.guidChannel = news_guid($1)
    order by s.dtCreated desc nulls last, s.guidPosting
$$;

create or replace function FindHomeDetails(guidPosting varchar)
returns setof xml language sql as $$
    select news_home_xml(h) from HomePosting h where h.guidPosting = news_guid($1)
$$;

create or replace function FindSectionDetails(guidPosting varchar)
returns setof xml language sql as $$
    select news_section_xml(s) from SectionPosting s where s.guidPosting = news_guid($1)
$$;

create or replace function SelectHomePage(guidPosting varchar)
returns integer language sql as $$
    update HomePosting set bSelected = 1 where HomePosting.guidPosting = news_guid($1);
    select 0
$$;

create or replace function SelectSectionPage(guidPosting varchar)
returns integer language sql as $$
    update SectionPosting set bSelected = 1 where SectionPosting.guidPosting = news_guid($1);
    select 0
$$;

create or replace function UnselectHomePages()
returns integer language sql as $$
    update HomePosting set bSelected = 0;
    select 0
$$;

create or replace function UnselectSectionPages(guidChannel varchar)
returns integer language sql as $$
    update SectionPosting set bSelected = 0 where SectionPosting.guidChannel = news_guid($1);
    select 0
$$;
