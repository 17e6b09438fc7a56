-- Authentication schemes of the managed systems' credentials (authdata lists only credentials whose
-- scheme exists).
insert into authentication_scheme (scheme_name, owner, date_created, is_active)
select v.name, 'system', now(), true from (values (1, 'Digest'), (2, 'Basic')) as v(id, name)
where not exists (select 1 from authentication_scheme) order by v.id;
