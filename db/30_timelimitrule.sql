-- The login time-limit rules applied to each user (PasswordPolicyService.CheckTimeLimitRule reads a user's rule ids before it lets the login on).
CREATE TABLE IF NOT EXISTS T_SEC_TIMELIMITRULEAPPLY (FUSERID bigint NOT NULL, FRULEID bigint NOT NULL);
