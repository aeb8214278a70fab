-- The history copies of the allocation log that AutoAllocLogService refills with "select *": after every file that adds columns to the log tables, each copy gets the columns of its table, in their order.
DO $$
DECLARE
    t text;
    c record;
BEGIN
    FOREACH t IN ARRAY ARRAY['t_org_autoallocloginfo', 't_org_autoallocloginfo_l', 't_org_autoalloclogdetail', 't_org_autoalloclogdetail_l'] LOOP
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I (LIKE %I)', replace(t || '_bk', '_l_bk', '_bk_l'), t);
        FOR c IN SELECT a.attname, format_type(a.atttypid, a.atttypmod) AS type FROM pg_attribute a
            WHERE a.attrelid = t::regclass AND a.attnum > 0 AND NOT a.attisdropped AND a.attname NOT IN
                (SELECT column_name FROM information_schema.columns WHERE table_name = replace(t || '_bk', '_l_bk', '_bk_l')) ORDER BY a.attnum LOOP
            EXECUTE format('ALTER TABLE %I ADD COLUMN %I %s', replace(t || '_bk', '_l_bk', '_bk_l'), c.attname, c.type);
        END LOOP;
    END LOOP;
END $$;
