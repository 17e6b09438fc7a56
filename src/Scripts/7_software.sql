-- Software images: the "All Images" group of the software menu (menu 2), which lists every image
-- (SoftwareRepository reads group 3 so), and the name filter of the image list.

insert into master_group_names (group_id, group_name, menu_id, owner, date_created, user_modified, date_modified, is_active)
select 3, 'All Images', 2, 'system', now(), 'system', now(), true
where not exists (select 1 from master_group_names where group_id = 3);

create or replace function get_softwares_filtered(filtername text)
returns setof software_images
language sql stable as $$
    select * from software_images where image_name ilike '%' || filtername || '%'
$$;
