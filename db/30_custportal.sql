-- Customer portal: basket and favourite goods (CustPortalService).
CREATE TABLE IF NOT EXISTS T_CP_GOODSBASKET (FID serial PRIMARY KEY, FBUYERID integer);
CREATE TABLE IF NOT EXISTS T_CP_FAVORITEGOODS (FID serial PRIMARY KEY, FBUYERID integer);
