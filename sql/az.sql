-- The A-Z directory: service areas and their entries (posts), with the stored procedures
-- that VelleDor.Utilities.BeltaLin calls. GUIDs are stored without braces.

create table if not exists ServiceArea (
    areaId serial primary key,
    serviceName varchar(255) not null,
    displayName varchar(255) not null,
    rootUrl varchar(38) not null
);

create table if not exists Post (
    postId serial primary key,
    areaId integer not null,
    postName varchar(255) not null,
    postGuid varchar(38) not null,
    displayName varchar(255) not null,
    altText varchar(255) not null
);

create or replace function az_guid(guid varchar) returns varchar
language sql immutable as $$ select btrim(coalesce(guid, ''), '{}') $$;

create or replace function InsertServiceArea(serviceName varchar, displayName varchar, rootUrl varchar)
returns integer language sql as $$
    insert into ServiceArea (serviceName, displayName, rootUrl)
    values (serviceName, displayName, az_guid(rootUrl))
    returning areaId
$$;

create or replace function UpdateServiceArea(areaId integer, serviceName varchar, displayName varchar, rootUrl varchar)
returns integer language sql as $$
    update ServiceArea set serviceName = $2, displayName = $3, rootUrl = az_guid($4)
    where ServiceArea.areaId = $1;
    select 0
$$;

create or replace function DeleteServiceArea(areaId integer)
returns integer language sql as $$
    delete from ServiceArea where ServiceArea.areaId = $1;
    select 0
$$;

create or replace function az_service_area_xml(a ServiceArea) returns xml
language sql immutable as $$
    select xmlelement(name "ServiceArea", xmlattributes(a.areaId as "areaId",
        a.serviceName as "serviceName", a.displayName as "displayName", a.rootUrl as "rootUrl"))
$$;

create or replace function GetServiceAreas()
returns setof xml language sql as $$
    select az_service_area_xml(a) from ServiceArea a order by a.displayName, a.areaId
$$;

create or replace function GetServiceItem(areaId integer)
returns setof xml language sql as $$
    select az_service_area_xml(a) from ServiceArea a where a.areaId = $1
$$;

create or replace function InsertPost(areaId integer, postName varchar, postGuid varchar, displayName varchar, altText varchar)
returns integer language sql as $$
    insert into Post (areaId, postName, postGuid, displayName, altText)
    values (areaId, postName, az_guid(postGuid), displayName, coalesce(altText, ''))
    returning postId
$$;

create or replace function UpdatePost(postId integer, areaId integer, postName varchar, postGuid varchar, displayName varchar, altText varchar)
returns integer language sql as $$
    update Post set areaId = $2, postName = $3, postGuid = az_guid($4), displayName = $5, altText = coalesce($6, '')
    where Post.postId = $1;
    select 0
$$;

create or replace function DeletePost(postId integer)
returns integer language sql as $$
    delete from Post where Post.postId = $1;
    select 0
$$;

create or replace function az_post_xml(p Post) returns xml
language sql immutable as $$
    select xmlelement(name "Post", xmlattributes(p.postId as "postId", p.areaId as "areaId",
        p.postName as "postName", p.postGuid as "postGuid", p.displayName as "displayName",
        p.altText as "altText"))
$$;

create or replace function GetPosts()
returns setof xml language sql as $$
    select az_post_xml(p) from Post p order by p.displayName, p.postId
$$;

create or replace function GetPostItem(postId integer)
returns setof xml language sql as $$
    select az_post_xml(p) from Post p where p.postId = $1
$$;
