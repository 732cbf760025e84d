-- What the library needs to run: scopes, employee types, units, sections, employees, field captions,
-- one enumeration, one extension table and one workflow lock. Rows hold from 2000 on, unchanged.
insert into scope values (1, '全部人员', ''), (2, '在职人员', 'etype_id=1');

insert into etype values (1, '在职', 0), (2, '离休', 0), (3, '合同工', 1);

insert into departmentfix (dept_id, dept_name, dept_super, dfc00, bgn_date, end_date, implement_date, disable_date) values
    (1, '总公司', 0, '001', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (2, '分公司', 1, '002', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (3, '办事处', 2, '003', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (4, '空单位', 0, '004', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31');
insert into departmentunfix (dept_id, dud00, bgn_date, end_date, implement_date, disable_date)
    select dept_id, 100000, bgn_date, end_date, implement_date, disable_date from departmentfix;

insert into section (sec_id, dept_id, sec_name, sec_super, sci00, bgn_date, end_date, implement_date, disable_date) values
    (1, 1, '人事部', 0, 1, '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (2, 1, '财务部', 0, 2, '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (3, 1, '薪资组', 2, 3, '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (4, 1, '空部门', 0, 4, '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (1, 2, '综合部', 0, 1, '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31');

insert into employeefix (emp_id, emp_name, etype_id, dept_id, sec_id, efc02, efc05, bgn_date, end_date, implement_date, disable_date) values
    (1, '张三', 1, 1, 1, 'A001', '110101900101123', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (2, '李四', 1, 1, 2, 'A002', '110101900202123', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (3, '王五', 3, 2, 1, 'B001', '110101900303123', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (4, '赵六', 2, 2, 1, 'B002', '110101500404123', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (5, '孙七', 1, 1, 3, 'A003', '110101900505123', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
    (6, '周八', 1, 1, 3, 'A003', '110101900606123', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31');
insert into employeeunfix (emp_id, eud00, eud01, eud02, eui00, bgn_date, end_date, implement_date, disable_date)
    select emp_id, 3000 + emp_id * 100, 500, 0, emp_id, bgn_date, end_date, implement_date, disable_date from employeefix;

insert into fielddictionary (table_name, field_name, field_desc, etype_id, bgn_date, end_date, in_use, transfer_from) values
    ('employeefix', 'emp_name', '姓名', 0, '2000-01-01', '9999-12-31', true, null),
    ('employeefix', 'efc02', '人员编号', 0, '2000-01-01', '9999-12-31', true, null),
    ('employeefix', 'efc05', '身份证号码', 0, '2000-01-01', '9999-12-31', true, null),
    ('employeefix', 'efc00', '职务', 1, '2000-01-01', '9999-12-31', true, null),
    ('employeefix', 'efd00', '津贴', 0, '2000-01-01', '9999-12-31', true, null),
    ('employeeunfix', 'eud00', '基本工资', 0, '2000-01-01', '9999-12-31', true, null),
    ('employeeunfix', 'eud01', '岗位工资', 0, '2000-01-01', '9999-12-31', true, '0'),
    ('employeeunfix', 'eud02', '津贴', 0, '2000-01-01', '9999-12-31', false, null),
    ('employeeunfix', 'eui00', '工龄', 0, '2000-01-01', '9999-12-31', true, 'eui00+1'),
    ('departmentfix', 'dept_name', '单位名称', 0, '2000-01-01', '9999-12-31', true, null),
    ('departmentfix', 'dfc00', '单位代码', 0, '2000-01-01', '9999-12-31', true, null),
    ('departmentunfix', 'dud00', '单位预算', 0, '2000-01-01', '9999-12-31', true, null),
    ('section', 'sec_name', '部门名称', 0, '2000-01-01', '9999-12-31', true, null),
    ('section', 'scc00', '部门电话', 0, '2000-01-01', '9999-12-31', true, null);

insert into enumitem values (1, '1', '初级', 1), (1, '2', '中级', 2), (1, '3', '高级', 3);

-- Key modes: 0 year, 1 year-month, 2 yyyymmdd, 3 year-month (option), 4 no key.
insert into exttable values ('调薪记录', 'ext_salarychange', 'change_date', 1);
insert into exttablefield values
    ('调薪记录', 0, 'change_date', '调薪日期', 't', 0, ''),
    ('调薪记录', 1, 'amount', '调薪金额', 'd', 0, ''),
    ('调薪记录', 2, 'grade', '职级', 'c', 1, ''),
    ('调薪记录', 3, 'dept_id', '单位', 'i', -1, ''),
    ('调薪记录', 4, 'sec_id', '部门', 'i', -2, 'dept_id');
create table ext_salarychange (emp_id integer not null, sort_index integer not null, implement_date timestamp not null,
    disable_date timestamp not null, remark varchar, change_date timestamp, amount numeric, grade varchar,
    dept_id integer, sec_id integer, primary key (emp_id, sort_index, implement_date));
insert into ext_salarychange values
    (1, 202401, '2000-01-01', '9999-12-31', '', '2024-01-15', 500, '1', 1, 1),
    (1, 202501, '2000-01-01', '9999-12-31', '', '2025-01-15', 800, '2', 1, 2);

insert into workflowlock values (2, 'Field', 'eud09');
