-- Tables of the salary database (PostgreSQL). Loaded by db/start.sh; drops and recreates all.
-- Rows of the dated tables cover the months bgn_date..end_date, as the version that holds from
-- implement_date to disable_date.
drop schema if exists public cascade;
create schema public;

create table employeefix (emp_id integer not null, emp_name varchar, etype_id integer, dept_id integer, sec_id integer);
create table employeeunfix (emp_id integer not null);
create table departmentfix (dept_id integer not null, dept_name varchar, dept_super integer);
create table departmentunfix (dept_id integer not null);
create table section (sec_id integer not null, dept_id integer not null, sec_name varchar, sec_super integer);

-- The numbered columns: prefix + type letter (c text, i integer, d money, t date) + index 00..max.
do $$
declare
    t record;
    k record;
    i integer;
begin
    for t in select * from (values ('employeefix', 'ef', 9), ('employeeunfix', 'eu', 9), ('departmentfix', 'df', 4),
                                   ('departmentunfix', 'du', 4), ('section', 'sc', 4)) as v(name, prefix, maxindex) loop
        for k in select * from (values ('c', 'varchar'), ('i', 'integer'), ('d', 'numeric'), ('t', 'timestamp')) as v(letter, sqltype) loop
            for i in 0..t.maxindex loop
                execute format('alter table %I add column %I %s', t.name, t.prefix || k.letter || lpad(i::text, 2, '0'), k.sqltype);
            end loop;
        end loop;
        execute format('alter table %I add column bgn_date timestamp not null, add column end_date timestamp not null, '
                       'add column implement_date timestamp not null, add column disable_date timestamp not null', t.name);
    end loop;
end $$;

alter table employeefix add primary key (emp_id, bgn_date, implement_date);
alter table employeeunfix add primary key (emp_id, bgn_date, implement_date);
alter table departmentfix add primary key (dept_id, bgn_date, implement_date);
alter table departmentunfix add primary key (dept_id, bgn_date, implement_date);
alter table section add primary key (sec_id, dept_id, bgn_date, implement_date);

create table etype (etype_id integer primary key, etype_name varchar, etype_super integer);

create table UpdateLog (id integer primary key, update_date timestamp, update_logon varchar);
create table UpdateLogDetail (id integer not null, sort_index integer not null, table_name varchar, field_name varchar,
    id1 integer, id2 integer, old_value varchar, new_value varchar, from_date timestamp, to_date timestamp,
    caller_id integer, caller_style integer, primary key (id, sort_index));

-- Field captions by table and employee type (0: every type) for the months bgn_date..end_date.
create table fielddictionary (table_name varchar not null, field_name varchar not null, field_desc varchar not null,
    etype_id integer not null default 0, bgn_date timestamp not null, end_date timestamp not null,
    in_use boolean not null default true, transfer_from varchar);

-- Query scopes: the condition each one adds.
create table scope (scope_id integer primary key, scope_name varchar, clause varchar);

-- Items of the enumerations, by enumeration id.
create table enumitem (enum_id integer not null, item_key varchar not null, item_name varchar not null,
    sort_index integer not null default 0, primary key (enum_id, item_key));

-- Extension tables: their definition, their fields in order, and one physical table each.
create table exttable (table_name varchar primary key, phy_table_name varchar not null, key_field varchar,
    key_mode integer not null);
create table exttablefield (table_name varchar not null, sort_index integer not null, field_name varchar not null,
    field_desc varchar not null, data_type varchar not null, enum_id integer not null default 0,
    enum_field varchar not null default '', primary key (table_name, sort_index));

-- Workflow locks: while a row names an employee type, that style and name may not be changed.
create table workflowlock (etype_id integer not null, lock_style varchar not null, lock_name varchar not null);
