-- Texts of the events that actions report (Models.Events.BootSuccess, ...); "XXXX" stands for the
-- system name.
create table if not exists master_events (
    event_id integer primary key,
    event_desc text,
    additional_details text
);

insert into master_events (event_id, event_desc, additional_details)
select v.event_id, v.event_desc, v.additional_details from (values
    (1, 'Boot configuration read', 'The boot configuration of XXXX was read.'),
    (2, 'The boot configuration of XXXX could not be read.', 'Check that XXXX and its management controller are reachable.')
) as v(event_id, event_desc, additional_details)
where not exists (select 1 from master_events m where m.event_id = v.event_id);
