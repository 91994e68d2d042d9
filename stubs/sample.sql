-- Sample rows for the README's start: alice holds both North rights, bob only South/Sales.
INSERT INTO core_accesscontrol.users VALUES (1, 'alice'), (2, 'bob');
INSERT INTO core_accesscontrol.accessgroups VALUES
    (999, 'Root', 0), (1000, 'Sites', 999), (1001, 'North', 1000), (1002, 'South', 1000);
INSERT INTO core_accesscontrol.accessitems VALUES
    (2, 'Sales', 1001), (3, 'Support', 1001), (4, 'Sales', 1002);
INSERT INTO core_accesscontrol.rolerights VALUES (10, 2), (10, 3), (20, 4);
INSERT INTO core_accesscontrol.roleusers VALUES (10, 1), (20, 2);
