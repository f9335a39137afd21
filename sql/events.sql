-- Events written by the EventApproved module when an event posting is approved, and listed
-- by the EventServerControl.

create table if not exists Events (
    PGUID varchar(50) primary key,
    EventTitle varchar(100) not null,
    StartDT timestamp not null,
    EndDT timestamp not null,
    Location varchar(100) not null,
    Category varchar(100) not null,
    Description varchar(3200) not null
);

create or replace function sp_UpdateEvent(PGUID varchar, EventTitle varchar, StartDT timestamp,
    EndDT timestamp, Location varchar, Category varchar, Description varchar)
returns integer language sql as $$
    insert into Events (PGUID, EventTitle, StartDT, EndDT, Location, Category, Description)
    values ($1, coalesce($2, ''), $3, $4, coalesce($5, ''), coalesce($6, ''), coalesce($7, ''))
    on conflict (PGUID) do update set EventTitle = excluded.EventTitle, StartDT = excluded.StartDT,
        EndDT = excluded.EndDT, Location = excluded.Location, Category = excluded.Category,
        Description = excluded.Description;
    select 0
$$;

-- Every filter is optional: the events overlapping StartDT..EndDT with that title, location
-- and category, soonest first.
create or replace function sp_ListEvents(EventTitle varchar default null, StartDT timestamp default null,
    EndDT timestamp default null, Location varchar default null, Category varchar default null)
returns table (EventTitle varchar, StartDT timestamp, EndDT timestamp, Location varchar,
    Category varchar, Description varchar, PGUID varchar)
language sql as $$
    select e.EventTitle, e.StartDT, e.EndDT, e.Location, e.Category, e.Description, e.PGUID
    from Events e
    where ($1 is null or e.EventTitle = $1)
      and ($2 is null or e.EndDT >= $2)
      and ($3 is null or e.StartDT <= $3)
      and ($4 is null or e.Location = $4)
      and ($5 is null or e.Category = $5)
    order by e.StartDT, e.EventTitle
$$;
