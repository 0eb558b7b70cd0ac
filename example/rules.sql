DELETE FROM userdata.planningconfigorderprisetting;
DELETE FROM userdata.orderprifactor;
INSERT INTO userdata.orderprifactor VALUES (1, 'Due Date', 0), (2, 'Numerical Attribute 1', 1);
INSERT INTO userdata.planningconfigorderprisetting VALUES (1, 1), (2, 2);
