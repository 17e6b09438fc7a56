-- Systems, groups, search and logs: the seed rows these parts read and the functions they call by
-- name. Every statement can run again on a database that has them.

-- Menus: 1 systems groups, 2 software image categories, 3 activity-log filters, 4 reports.
insert into menu_names (menu_id, menu_name, owner, date_created, user_modified, date_modified, is_active)
select v.id, v.name, 'system', now(), 'system', now(), true
from (values (1, 'systems'), (2, 'software'), (3, 'activitylogs'), (4, 'reports')) as v(id, name)
where not exists (select 1 from menu_names m where m.menu_id = v.id);

-- Master group 2, every system.
insert into master_group_names (group_id, group_name, menu_id, owner, date_created, user_modified, date_modified, is_active)
select 2, 'All Devices', 1, 'system', now(), 'system', now(), true
where not exists (select 1 from master_group_names where group_id = 2);

-- A group id is looked up in group_names first, then in master_group_names, so new groups take
-- ids above the master ones.
select setval('group_names_group_id_seq', 100, false)
where coalesce((select last_value from pg_sequences where sequencename = 'group_names_group_id_seq'), 0) < 100;

-- Systems of a group (0 or a master group of menu 1: all systems), optionally those whose name,
-- address or tags contain the filter text.
create or replace function get_targets(p_menuid integer, p_isfiltering boolean, p_filtername text)
returns table (system_id integer, is_secure boolean, dnsname text, ip4address text, ip6address text, last_powerstate text,
    operating_system text, system_environment text, mac_address text, total_memory text, error_status integer,
    error_message text, processor text, chassis text, last_update timestamp, labels text, owner text)
language sql as $$
    select s.system_id, coalesce(s.is_secure, false), s.dnsname, s.ip4address, s.ip6address, s.last_powerstate,
        s.operating_system, s.system_environment, s.mac_address, s.total_memory, s.error_status, s.error_message,
        coalesce(s.processor, ''), coalesce(s.chassis, ''), coalesce(s.last_update, '0001-01-01'), s.labels, s.owner
    from systems s
    where (p_menuid = 0
        or p_menuid in (select m.group_id from master_group_names m where m.menu_id = 1)
        or s.system_id in (select g.system_id from group_systems g where g.group_id = p_menuid))
      and (not p_isfiltering or concat_ws(' ', s.dnsname, s.ip4address, s.labels) ilike '%' || p_filtername || '%')
    order by s.dnsname
$$;

-- Inventory rows of the system with this name.
create or replace function get_inventry(p_systemname text)
returns setof inventory
language sql as $$
    select i.* from inventory i join systems s on s.system_id = i.system_id where s.dnsname = p_systemname
$$;

-- Activity logs with their severity name; p_menuname is a log source ('' or 'All Logs': every
-- source), the filter text is looked for in the visible columns.
create or replace function get_logs(p_isfiltering boolean, p_filtername text, p_menuname text)
returns table (log_id integer, severity text, severityid integer, log_time text, source text, component text, owner text,
    short_description text, long_description text, system text, date_created timestamp, date_modified timestamp)
language sql as $$
    select a.log_id, m.severity_name, coalesce(a.severity, 0), a.log_time, a.source, a.component, a.owner,
        a.short_description, a.long_description, a.system,
        coalesce(a.date_created, '0001-01-01'), coalesce(a.date_modified, a.date_created, '0001-01-01')
    from activity_log a left join master_severity m on m.severity_id = a.severity
    where (p_menuname in ('', 'All Logs') or a.source = p_menuname)
      and (not p_isfiltering or concat_ws(' ', m.severity_name, a.source, a.component, a.owner, a.short_description, a.system)
          ilike '%' || p_filtername || '%')
$$;

-- What the search box offers for a text: systems, images and active groups whose name contains it.
create or replace function get_searchedcontent(p_search text)
returns table (id integer, value text, type text, selectedobject text)
language sql as $$
    select (row_number() over ())::integer, t.value, t.type, t.value from (
        select s.dnsname as value, 'systems' as type from systems s where s.dnsname ilike '%' || p_search || '%'
        union all
        select i.image_name, 'images' from software_images i where i.image_name ilike '%' || p_search || '%'
        union all
        select g.group_name, case g.menu_id when 1 then 'groups' when 2 then 'software' when 3 then 'logs' else 'reports' end
        from (select group_name, menu_id, is_active from group_names
              union all select group_name, menu_id, is_active from master_group_names) g
        where g.is_active and g.group_name ilike '%' || p_search || '%'
    ) t
$$;

-- How many systems, groups, images, logs and reports contain the text.
create or replace function get_searchedcontent_count_globalsearch(p_search text)
returns table (grouptype text, grouptypename text, totalcount integer)
language sql as $$
    select 'systems', 'Systems', (select count(*) from systems where dnsname ilike '%' || p_search || '%')::integer
    union all
    select 'groups', 'Groups', (select count(*) from group_names where menu_id = 1 and is_active and group_name ilike '%' || p_search || '%')::integer
    union all
    select 'software', 'Software', (select count(*) from software_images where image_name ilike '%' || p_search || '%')::integer
    union all
    select 'logs', 'Logs', (select count(*) from activity_log where short_description ilike '%' || p_search || '%')::integer
    union all
    select 'reports', 'Reports', (select count(*) from group_names where menu_id = 4 and is_active and group_name ilike '%' || p_search || '%')::integer
$$;
