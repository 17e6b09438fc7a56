-- DMTF power states: the state's name and the label of the action that sets it.
insert into master_powerstates (dmtf_state, power_state, friendly_name, description)
select v.dmtf_state, v.power_state, v.friendly_name, v.description from (values
    (2, 'On', 'Power On', 'Set the power to On'),
    (3, 'Sleeping Lightly', 'Sleep Light', 'Set the power to Sleep Light'),
    (4, 'Sleeping', 'Sleep', 'Set the power to Sleep'),
    (5, 'Power Cycle (Off Soft)', 'Immediate Power Reset', 'Set the power to Power Cycle (Off Soft)'),
    (6, 'Power Off - Hard', 'Power Off - Hard', 'Set the power to Power Off - Hard'),
    (7, 'Hibernating', 'Hibernate', 'Set the power to Hibernating'),
    (8, 'Off', 'Immediate Power Off', 'Set the power to Off'),
    (9, 'Power Cycle (Off Hard)', 'Power Cycle (Off Hard)', 'Set the power to Power Cycle (Off Hard)'),
    (10, 'Master Bus Reset', 'Immediate Warm Reset', 'Set the power to Master Bus Reset'),
    (11, 'Diagnostic Interrupt (NMI)', 'Immediate Diagnostic Interrupt', 'Set the power to Diagnostic Interrupt (NMI)'),
    (12, 'Off', 'Shut down', 'Set the power to Off'),
    (13, 'Power Off - Hard Graceful', 'Power Off - Hard Graceful', 'Set the power to Power Off - Hard Graceful'),
    (14, 'Master Bus Reset Graceful', 'Warm Restart', 'Set the power to Master Bus Reset Graceful'),
    (15, 'Power Cycle (Off - Soft Graceful)', 'Restart', 'Set the power to Power Cycle (Off - Soft Graceful)'),
    (16, 'Power Cycle (Off - Hard Graceful)', 'Power Cycle (Off - Hard Graceful)', 'Set the power to Power Cycle (Off - Hard Graceful)')
) as v(dmtf_state, power_state, friendly_name, description)
where not exists (select 1 from master_powerstates m where m.dmtf_state = v.dmtf_state);

-- The power states every system of a group supports; group 2 is the group of all systems.
create or replace function get_group_supported_powerstates(p_group_id integer)
returns table (value integer, text text, description text)
language sql as $$
    with members as (
        select s.system_id from systems s
        where p_group_id = 2 or s.system_id in (select g.system_id from group_systems g where g.group_id = p_group_id)
    )
    select m.dmtf_state, m.power_state, m.description
    from master_powerstates m
    join supported_powerstate sp on sp.power_state_value = m.dmtf_state
    where sp.system_id in (select system_id from members)
    group by m.dmtf_state, m.power_state, m.description
    having count(distinct sp.system_id) = (select count(*) from members)
    order by m.dmtf_state
$$;
