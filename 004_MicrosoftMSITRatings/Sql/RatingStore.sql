-- RatingStore database for PostgreSQL 15: the tables and the stored procedures that
-- 004 Microsoft.MSIT.Ratings.Store calls, written as PostgreSQL functions for the SQL Server
-- stand-in (stubs/SqlServer), which turns a call of dbo.Proc_Name into
--   SELECT * FROM proc_name(param => value, ...)
-- Function and parameter names are the SQL Server names in lower case without '@'.
-- Result columns carry the mixed-case names the C# code reads; an output parameter is the
-- result column of its lower-case name (read from the first row).
-- Errors carry the SqlException.Number in HINT:
--   50000 a rating's owner cannot evaluate it        (SqlCustomErrorCodes.EvaluatedByRatingOwner)
--   50001 one evaluation per user and rating         (SqlCustomErrorCodes.UserCannotEvaluateRatingMultipleTimes)
--   50002 the rating no longer exists (eval/comment) (GlobalConstants.PARENTDELETEDERROR)
--   50003 one rating per user and item               (SqlCustomErrorCodes.UserAlreadyCreatedRating; 009 reads 50003)
-- Paged procedures: when the page is empty they return one row whose data columns are all
-- NULL and which carries only totalrows, so the output parameter still has a value.
-- Re-runnable: tables IF NOT EXISTS, views and functions CREATE OR REPLACE.
-- Load into database "RatingStore" together with 008's DownloadTracker.sql.

-- ---------------------------------------------------------------------------------------------
-- Tables (snake_case columns, so they never clash with the lower-case parameter names)

CREATE TABLE IF NOT EXISTS user_account (
    account_id   serial PRIMARY KEY,
    lob_user_id  text NOT NULL,
    display_name text NOT NULL DEFAULT '',
    job_role     text NOT NULL DEFAULT '',
    created      timestamp NOT NULL DEFAULT localtimestamp
);
-- SQL Server's default collation compares case-insensitively; user ids are looked up that way.
CREATE UNIQUE INDEX IF NOT EXISTS user_account_lob_user_id ON user_account (lower(lob_user_id));

CREATE TABLE IF NOT EXISTS rated_item (
    item_pk        serial PRIMARY KEY,
    content_source text NOT NULL,              -- @Namespace (the content source id)
    item_id        text NOT NULL,
    item_title     text NOT NULL DEFAULT '',
    item_url       text NOT NULL DEFAULT '',
    roll_up        text,
    site_path      text,
    is_internal    boolean NOT NULL DEFAULT false,
    average_rating float8 NOT NULL DEFAULT 0,  -- kept by ratingstore_recompute
    total_ratings  integer NOT NULL DEFAULT 0,
    terms          text,
    created        timestamp NOT NULL DEFAULT localtimestamp,
    UNIQUE (content_source, item_id)
);
CREATE INDEX IF NOT EXISTS rated_item_roll_up ON rated_item (roll_up);

CREATE TABLE IF NOT EXISTS rating (
    rating_id           serial PRIMARY KEY,
    content_source      text NOT NULL,
    item_id             text NOT NULL,
    account_id          integer NOT NULL REFERENCES user_account (account_id),
    rating_value        integer NOT NULL,
    comment_text        text NOT NULL DEFAULT '',
    site_path           text,
    positive_eval_count integer NOT NULL DEFAULT 0,
    total_eval_count    integer NOT NULL DEFAULT 0,
    created             timestamp NOT NULL DEFAULT localtimestamp,
    UNIQUE (content_source, item_id, account_id)
);

CREATE TABLE IF NOT EXISTS rating_eval (
    rating_id  integer NOT NULL REFERENCES rating (rating_id) ON DELETE CASCADE,
    account_id integer NOT NULL REFERENCES user_account (account_id),
    helpful    boolean NOT NULL,
    created    timestamp NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY (rating_id, account_id)
);

CREATE TABLE IF NOT EXISTS rating_comment (
    comment_id   serial PRIMARY KEY,
    rating_id    integer NOT NULL REFERENCES rating (rating_id) ON DELETE CASCADE,
    account_id   integer NOT NULL REFERENCES user_account (account_id),
    comment_text text NOT NULL DEFAULT '',
    created      timestamp NOT NULL DEFAULT localtimestamp
);
CREATE INDEX IF NOT EXISTS rating_comment_rating_id ON rating_comment (rating_id);

-- ---------------------------------------------------------------------------------------------
-- Row shapes as the C# code reads them (ItemDataService / RatingDataService /
-- RatingCommentCollectionDataService / UserAccountDataService CreateTable)

CREATE OR REPLACE VIEW rated_item_row AS
SELECT i.content_source AS "Namespace",
       i.item_id        AS "ItemId",
       i.item_title     AS "Title",
       i.item_url       AS "Url",
       i.roll_up        AS "RollUp",
       i.average_rating AS "AverageRating",
       i.total_ratings  AS "TotalRatings",
       i.terms          AS "Terms",
       i.created        AS "Created"
FROM rated_item i;

CREATE OR REPLACE VIEW rating_row AS
SELECT r.rating_id           AS "RatingId",
       r.content_source      AS "Namespace",
       r.item_id             AS "ItemId",
       r.comment_text        AS "Comment",
       r.rating_value        AS "Rating",
       r.created             AS "Created",
       r.positive_eval_count AS "PositiveEvalCount",
       r.total_eval_count    AS "TotalEvalCount",
       (SELECT count(*)::integer FROM rating_comment c WHERE c.rating_id = r.rating_id)
                             AS "TotalCommentCount",
       a.account_id          AS "AccountId",
       a.lob_user_id         AS "LobUserId",
       a.display_name        AS "DisplayName",
       a.job_role            AS "JobRole"
FROM rating r
JOIN user_account a ON a.account_id = r.account_id;

CREATE OR REPLACE VIEW rating_comment_row AS
SELECT c.comment_id   AS "CommentId",
       c.rating_id    AS "RatingId",
       c.comment_text AS "Comment",
       c.created      AS "Created",
       a.account_id   AS "AccountId",
       a.lob_user_id  AS "LobUserId",
       a.display_name AS "DisplayName",
       a.job_role     AS "JobRole"
FROM rating_comment c
JOIN user_account a ON a.account_id = c.account_id;

CREATE OR REPLACE VIEW user_account_row AS
SELECT a.account_id   AS "AccountId",
       a.lob_user_id  AS "LobUserId",
       a.display_name AS "DisplayName",
       a.job_role     AS "JobRole"
FROM user_account a;

-- ---------------------------------------------------------------------------------------------
-- Helpers (not procedures the code calls)

-- Recomputes an item's average and total from its ratings.
CREATE OR REPLACE FUNCTION ratingstore_recompute(p_namespace text, p_itemid text)
RETURNS void LANGUAGE sql AS $$
    UPDATE rated_item i
       SET average_rating = coalesce((SELECT avg(r.rating_value)::float8 FROM rating r
                                       WHERE r.content_source = i.content_source
                                         AND r.item_id = i.item_id), 0),
           total_ratings  = (SELECT count(*)::integer FROM rating r
                              WHERE r.content_source = i.content_source
                                AND r.item_id = i.item_id)
     WHERE i.content_source = p_namespace AND i.item_id = p_itemid;
$$;

-- Item ids from '<ROOT><item id="a" /><item id="b" /></ROOT>', in list order. xpath() gives
-- attribute text still escaped, so the five XML entities are undone here. ItemCollectionDataService
-- does not escape ids, so text that is not well-formed XML is read with a pattern instead.
CREATE OR REPLACE FUNCTION ratingstore_ids(p_xml text)
RETURNS TABLE(id text, pos bigint) LANGUAGE sql IMMUTABLE AS $$
    SELECT replace(replace(replace(replace(replace(t.a::text,
               '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&'), t.o
      FROM unnest(CASE WHEN xml_is_well_formed_document(p_xml)
                       THEN xpath('/ROOT/item/@id', p_xml::xml) END) WITH ORDINALITY AS t(a, o)
    UNION ALL
    SELECT m.a[1], m.o
      FROM regexp_matches(p_xml, '<item\s+id="([^"]*)"', 'g') WITH ORDINALITY AS m(a, o)
     WHERE NOT xml_is_well_formed_document(p_xml);
$$;

-- Turns @OrderBy ("Created DESC, RatingId DESC" and the like) into an ORDER BY list over the
-- allowed result columns; anything else gives p_default.
CREATE OR REPLACE FUNCTION ratingstore_orderby(p_orderby text, p_allowed text[], p_default text)
RETURNS text LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    term  text;
    parts text[];
    col   text;
    dir   text;
    res   text[] := '{}';
BEGIN
    IF p_orderby IS NULL OR btrim(p_orderby) = '' THEN
        RETURN p_default;
    END IF;
    FOREACH term IN ARRAY string_to_array(p_orderby, ',') LOOP
        parts := regexp_split_to_array(btrim(term), '\s+');
        IF array_length(parts, 1) > 2 THEN
            RETURN p_default;
        END IF;
        SELECT a INTO col FROM unnest(p_allowed) a
         WHERE lower(a) = lower(btrim(parts[1], '[]'));
        dir := upper(coalesce(parts[2], 'ASC'));
        IF col IS NULL OR dir NOT IN ('ASC', 'DESC') THEN
            RETURN p_default;
        END IF;
        res := res || (quote_ident(col) || ' ' || dir);
    END LOOP;
    RETURN array_to_string(res, ', ');
END;
$$;

-- ---------------------------------------------------------------------------------------------
-- Items

-- dbo.RatedItem_Get @Namespace, @ItemId -> item row (0 rows when unknown)
CREATE OR REPLACE FUNCTION RatedItem_Get(namespace text, itemid text)
RETURNS SETOF rated_item_row LANGUAGE sql STABLE AS $$
    SELECT * FROM rated_item_row v WHERE v."Namespace" = namespace AND v."ItemId" = itemid;
$$;

-- dbo.RatedItem_Add @Namespace, @ItemId, @Title, @URL, @Site, @Internal[, @RollUp] -> item row.
-- Registering an item that exists updates its title, url and site (009 posts an item each time);
-- a NULL roll-up keeps the stored one.
CREATE OR REPLACE FUNCTION RatedItem_Add(namespace text, itemid text,
                                         title text DEFAULT NULL, url text DEFAULT NULL,
                                         site text DEFAULT NULL, internal boolean DEFAULT false,
                                         rollup text DEFAULT NULL)
RETURNS SETOF rated_item_row LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO rated_item AS i (content_source, item_id, item_title, item_url, site_path, is_internal, roll_up)
    VALUES (namespace, itemid, coalesce(title, ''), coalesce(url, ''), site, coalesce(internal, false), rollup)
    ON CONFLICT (content_source, item_id) DO UPDATE
       SET item_title  = EXCLUDED.item_title,
           item_url    = EXCLUDED.item_url,
           site_path   = coalesce(EXCLUDED.site_path, i.site_path),
           is_internal = EXCLUDED.is_internal,
           roll_up     = coalesce(EXCLUDED.roll_up, i.roll_up);
    PERFORM ratingstore_recompute(namespace, itemid);
    RETURN QUERY SELECT * FROM rated_item_row v WHERE v."Namespace" = namespace AND v."ItemId" = itemid;
END;
$$;

-- dbo.RatedItem_Update @Namespace, @ItemId, @Title, @URL[, @RollUp] -> item row.
-- Without @RollUp (or NULL) the stored roll-up stays.
CREATE OR REPLACE FUNCTION RatedItem_Update(namespace text, itemid text,
                                            title text DEFAULT NULL, url text DEFAULT NULL,
                                            rollup text DEFAULT NULL)
RETURNS SETOF rated_item_row LANGUAGE plpgsql AS $$
BEGIN
    UPDATE rated_item i
       SET item_title = coalesce(title, ''),
           item_url   = coalesce(url, ''),
           roll_up    = coalesce(rollup, i.roll_up)
     WHERE i.content_source = namespace AND i.item_id = itemid;
    RETURN QUERY SELECT * FROM rated_item_row v WHERE v."Namespace" = namespace AND v."ItemId" = itemid;
END;
$$;

-- dbo.RatedItems_Get @namespace, @ItemIds ('<ROOT><item id=".."/></ROOT>') -> item rows in list order
CREATE OR REPLACE FUNCTION RatedItems_Get(namespace text, itemids text)
RETURNS SETOF rated_item_row LANGUAGE sql STABLE AS $$
    SELECT v.* FROM ratingstore_ids(itemids) ids
      JOIN rated_item_row v ON v."ItemId" = ids.id
     WHERE v."Namespace" = namespace
     ORDER BY ids.pos;
$$;

-- RatedItems_GetByRollUp @RollUp -> item rows of that roll-up (any content source, as called)
CREATE OR REPLACE FUNCTION RatedItems_GetByRollUp(rollup text)
RETURNS SETOF rated_item_row LANGUAGE sql STABLE AS $$
    SELECT v.* FROM rated_item_row v WHERE v."RollUp" = rollup
     ORDER BY v."Title", v."ItemId";
$$;

-- ---------------------------------------------------------------------------------------------
-- Ratings

-- dbo.Ratings_Get @namespace, @ItemId -> rating rows, newest first
CREATE OR REPLACE FUNCTION Ratings_Get(namespace text, itemid text)
RETURNS SETOF rating_row LANGUAGE sql STABLE AS $$
    SELECT * FROM rating_row v WHERE v."Namespace" = namespace AND v."ItemId" = itemid
     ORDER BY v."Created" DESC, v."RatingId" DESC;
$$;

-- dbo.Ratings_GetPage @namespace, @ItemId, @OrderBy, @StartRow, @EndRow, @TotalRows OUTPUT
-- -> rows StartRow..EndRow (1-based, inclusive) in @OrderBy order; totalrows = all ratings of the item.
CREATE OR REPLACE FUNCTION Ratings_GetPage(namespace text, itemid text,
                                           orderby text DEFAULT NULL,
                                           startrow integer DEFAULT 1,
                                           endrow integer DEFAULT 2147483647)
RETURNS TABLE("RatingId" integer, "Namespace" text, "ItemId" text, "Comment" text,
              "Rating" integer, "Created" timestamp, "PositiveEvalCount" integer,
              "TotalEvalCount" integer, "TotalCommentCount" integer, "AccountId" integer,
              "LobUserId" text, "DisplayName" text, "JobRole" text, totalrows integer)
LANGUAGE plpgsql STABLE AS $$
DECLARE
    total integer;
BEGIN
    SELECT count(*) INTO total FROM rating r
     WHERE r.content_source = namespace AND r.item_id = itemid;
    RETURN QUERY EXECUTE format(
        'SELECT q."RatingId", q."Namespace", q."ItemId", q."Comment", q."Rating", q."Created",
                q."PositiveEvalCount", q."TotalEvalCount", q."TotalCommentCount", q."AccountId",
                q."LobUserId", q."DisplayName", q."JobRole", $5
           FROM (SELECT v.*, row_number() OVER (ORDER BY %s) AS rn
                   FROM rating_row v WHERE v."Namespace" = $1 AND v."ItemId" = $2) q
          WHERE q.rn BETWEEN $3 AND $4 ORDER BY q.rn',
        ratingstore_orderby(orderby, ARRAY['Created', 'Rating', 'RatingId', 'LobUserId', 'DisplayName'],
                            '"Created" DESC, "RatingId" DESC'))
    USING namespace, itemid, startrow, endrow, total;
    IF NOT FOUND THEN
        totalrows := total;    -- outputs-only row: every data column NULL
        RETURN NEXT;
    END IF;
END;
$$;

-- dbo.Ratings_GetByItemIdList @namespace, @ItemIds, @LobUserId -> that user's ratings of the listed items
CREATE OR REPLACE FUNCTION Ratings_GetByItemIdList(namespace text, itemids text, lobuserid text)
RETURNS SETOF rating_row LANGUAGE sql STABLE AS $$
    SELECT v.* FROM ratingstore_ids(itemids) ids
      JOIN rating_row v ON v."ItemId" = ids.id
     WHERE v."Namespace" = namespace AND lower(v."LobUserId") = lower(lobuserid)
     ORDER BY ids.pos;
$$;

-- dbo.Rating_GetByLobUserId @namespace, @ItemId, @LobUserId -> that user's rating of the item
CREATE OR REPLACE FUNCTION Rating_GetByLobUserId(namespace text, itemid text, lobuserid text)
RETURNS SETOF rating_row LANGUAGE sql STABLE AS $$
    SELECT * FROM rating_row v
     WHERE v."Namespace" = namespace AND v."ItemId" = itemid
       AND lower(v."LobUserId") = lower(lobuserid);
$$;

-- dbo.Rating_Get @RatingId, @namespace -> the rating (namespace checked when given)
CREATE OR REPLACE FUNCTION Rating_Get(ratingid integer, namespace text DEFAULT NULL)
RETURNS SETOF rating_row LANGUAGE sql STABLE AS $$
    SELECT * FROM rating_row v
     WHERE v."RatingId" = ratingid
       AND (coalesce(namespace, '') = '' OR v."Namespace" = namespace);
$$;

-- dbo.SearchRatingData @CommentText, @UserNameText, @HostName (each optional) -> rating rows
-- plus the item's Title, Url and the Site. Comment and user text match anywhere, case-insensitive
-- (user: LobUserId or DisplayName); HostName matches the host part of the site recorded on the
-- rating, or on its item when the rating has none (the admin page passes Central Administration's
-- SitePath, so the port and path are not compared). Newest first.
CREATE OR REPLACE FUNCTION SearchRatingData(commenttext text DEFAULT NULL,
                                            usernametext text DEFAULT NULL,
                                            hostname text DEFAULT NULL)
RETURNS TABLE("RatingId" integer, "Namespace" text, "ItemId" text, "Comment" text,
              "Rating" integer, "Created" timestamp, "PositiveEvalCount" integer,
              "TotalEvalCount" integer, "TotalCommentCount" integer, "AccountId" integer,
              "LobUserId" text, "DisplayName" text, "JobRole" text,
              "Title" text, "Url" text, "Site" text)
LANGUAGE sql STABLE AS $$
    SELECT v.*, i.item_title, i.item_url, coalesce(r.site_path, i.site_path)
      FROM rating_row v
      JOIN rating r ON r.rating_id = v."RatingId"
      LEFT JOIN rated_item i ON i.content_source = r.content_source AND i.item_id = r.item_id
     WHERE (coalesce(commenttext, '') = ''
            OR strpos(lower(v."Comment"), lower(commenttext)) > 0)
       AND (coalesce(usernametext, '') = ''
            OR strpos(lower(v."LobUserId"), lower(usernametext)) > 0
            OR strpos(lower(v."DisplayName"), lower(usernametext)) > 0)
       AND (coalesce(hostname, '') = ''
            OR coalesce(r.site_path, i.site_path) IS NULL
            OR lower(substring(coalesce(r.site_path, i.site_path) FROM '^[^:/]*'))
               = lower(substring(hostname FROM '^[^:/]*')))
     ORDER BY v."Created" DESC, v."RatingId" DESC;
$$;

-- dbo.Rating_Add @namespace, @ItemId, @Comment, @Rating, @AccountId, @Site, @RatingId OUTPUT
-- One rating per user and item: a second raises 50003.
CREATE OR REPLACE FUNCTION Rating_Add(namespace text, itemid text, rating integer, accountid integer,
                                      comment text DEFAULT NULL, site text DEFAULT NULL)
RETURNS TABLE(ratingid integer) LANGUAGE plpgsql AS $$
DECLARE
    new_id integer;
BEGIN
    IF EXISTS (SELECT 1 FROM rating r WHERE r.content_source = namespace
                  AND r.item_id = itemid AND r.account_id = accountid) THEN
        RAISE EXCEPTION 'The user has already rated this item.' USING HINT = '50003';
    END IF;
    BEGIN
        INSERT INTO rating (content_source, item_id, account_id, rating_value, comment_text, site_path)
        VALUES (namespace, itemid, accountid, Rating_Add.rating, coalesce(comment, ''), site)
        RETURNING rating_id INTO new_id;
    EXCEPTION WHEN unique_violation THEN
        RAISE EXCEPTION 'The user has already rated this item.' USING HINT = '50003';
    END;
    PERFORM ratingstore_recompute(namespace, itemid);
    ratingid := new_id;
    RETURN NEXT;
END;
$$;

-- dbo.Rating_Update @RatingId, @Namespace, @ItemId, @Comment, @Rating, @Site
-- (the rating keeps its own namespace and item; a NULL site keeps the stored one)
CREATE OR REPLACE FUNCTION Rating_Update(ratingid integer, rating integer,
                                         namespace text DEFAULT NULL, itemid text DEFAULT NULL,
                                         comment text DEFAULT NULL, site text DEFAULT NULL)
RETURNS TABLE(return_value integer) LANGUAGE plpgsql AS $$
DECLARE
    r_ns   text;
    r_item text;
BEGIN
    UPDATE rating r
       SET rating_value = Rating_Update.rating,
           comment_text = coalesce(comment, ''),
           site_path    = coalesce(site, r.site_path)
     WHERE r.rating_id = ratingid
    RETURNING r.content_source, r.item_id INTO r_ns, r_item;
    IF FOUND THEN
        PERFORM ratingstore_recompute(r_ns, r_item);
    END IF;
    return_value := 0;
    RETURN NEXT;
END;
$$;

-- dbo.SaveRatingComments @RatingId, @Comment
CREATE OR REPLACE FUNCTION SaveRatingComments(ratingid integer, comment text DEFAULT NULL)
RETURNS TABLE(return_value integer) LANGUAGE sql AS $$
    UPDATE rating r SET comment_text = coalesce(comment, '') WHERE r.rating_id = ratingid;
    SELECT 0;
$$;

-- dbo.RatingEval_Add @AccountId, @RatingId, @Eval, @ContentSourceId
-- 50002 rating gone, 50000 owner evaluates own rating, 50001 second evaluation by the same user.
CREATE OR REPLACE FUNCTION RatingEval_Add(accountid integer, ratingid integer, eval boolean,
                                          contentsourceid text DEFAULT NULL)
RETURNS TABLE(return_value integer) LANGUAGE plpgsql AS $$
DECLARE
    owner_id integer;
BEGIN
    SELECT r.account_id INTO owner_id FROM rating r WHERE r.rating_id = ratingid FOR UPDATE;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'The rating does not exist.' USING HINT = '50002';
    END IF;
    IF owner_id = accountid THEN
        RAISE EXCEPTION 'The owner of a rating cannot evaluate it.' USING HINT = '50000';
    END IF;
    IF EXISTS (SELECT 1 FROM rating_eval e WHERE e.rating_id = ratingid AND e.account_id = accountid) THEN
        RAISE EXCEPTION 'The user has already evaluated this rating.' USING HINT = '50001';
    END IF;
    INSERT INTO rating_eval (rating_id, account_id, helpful) VALUES (ratingid, accountid, eval);
    UPDATE rating r
       SET total_eval_count    = r.total_eval_count + 1,
           positive_eval_count = r.positive_eval_count + CASE WHEN eval THEN 1 ELSE 0 END
     WHERE r.rating_id = ratingid;
    return_value := 0;
    RETURN NEXT;
END;
$$;

-- dbo.Rating_Delete @RatingId, @ItemId -> deletes the rating with its evaluations and comments
CREATE OR REPLACE FUNCTION Rating_Delete(ratingid integer, itemid text DEFAULT NULL)
RETURNS TABLE(return_value integer) LANGUAGE plpgsql AS $$
DECLARE
    r_ns   text;
    r_item text;
BEGIN
    DELETE FROM rating r WHERE r.rating_id = ratingid
    RETURNING r.content_source, r.item_id INTO r_ns, r_item;
    IF FOUND THEN
        PERFORM ratingstore_recompute(r_ns, r_item);
    END IF;
    return_value := 0;
    RETURN NEXT;
END;
$$;

-- ---------------------------------------------------------------------------------------------
-- Comments on ratings

-- dbo.RatingComments_Get @RatingId -> comment rows, newest first
CREATE OR REPLACE FUNCTION RatingComments_Get(ratingid integer)
RETURNS SETOF rating_comment_row LANGUAGE sql STABLE AS $$
    SELECT * FROM rating_comment_row v WHERE v."RatingId" = ratingid
     ORDER BY v."Created" DESC, v."CommentId" DESC;
$$;

-- dbo.RatingComments_GetPage @RatingId, @OrderBy, @StartRow, @EndRow, @TotalRows OUTPUT
CREATE OR REPLACE FUNCTION RatingComments_GetPage(ratingid integer,
                                                  orderby text DEFAULT NULL,
                                                  startrow integer DEFAULT 1,
                                                  endrow integer DEFAULT 2147483647)
RETURNS TABLE("CommentId" integer, "RatingId" integer, "Comment" text, "Created" timestamp,
              "AccountId" integer, "LobUserId" text, "DisplayName" text, "JobRole" text,
              totalrows integer)
LANGUAGE plpgsql STABLE AS $$
DECLARE
    total integer;
BEGIN
    SELECT count(*) INTO total FROM rating_comment c WHERE c.rating_id = ratingid;
    RETURN QUERY EXECUTE format(
        'SELECT q."CommentId", q."RatingId", q."Comment", q."Created", q."AccountId",
                q."LobUserId", q."DisplayName", q."JobRole", $4
           FROM (SELECT v.*, row_number() OVER (ORDER BY %s) AS rn
                   FROM rating_comment_row v WHERE v."RatingId" = $1) q
          WHERE q.rn BETWEEN $2 AND $3 ORDER BY q.rn',
        ratingstore_orderby(orderby, ARRAY['Created', 'Comment', 'CommentId', 'LobUserId', 'DisplayName'],
                            '"Created" DESC, "CommentId" DESC'))
    USING ratingid, startrow, endrow, total;
    IF NOT FOUND THEN
        totalrows := total;    -- outputs-only row: every data column NULL
        RETURN NEXT;
    END IF;
END;
$$;

-- RatingComment_Get @CommentId, @RatingId -> the comment
CREATE OR REPLACE FUNCTION RatingComment_Get(commentid integer, ratingid integer DEFAULT NULL)
RETURNS SETOF rating_comment_row LANGUAGE sql STABLE AS $$
    SELECT * FROM rating_comment_row v
     WHERE v."CommentId" = commentid AND (ratingid IS NULL OR v."RatingId" = ratingid);
$$;

-- dbo.RatingComment_Add @AccountId, @RatingId, @Comment, @CommentId OUTPUT (50002 when the rating is gone)
CREATE OR REPLACE FUNCTION RatingComment_Add(accountid integer, ratingid integer, comment text DEFAULT NULL)
RETURNS TABLE(commentid integer) LANGUAGE plpgsql AS $$
DECLARE
    new_id integer;
BEGIN
    PERFORM 1 FROM rating r WHERE r.rating_id = ratingid;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'The rating does not exist.' USING HINT = '50002';
    END IF;
    INSERT INTO rating_comment (rating_id, account_id, comment_text)
    VALUES (ratingid, accountid, coalesce(comment, ''))
    RETURNING comment_id INTO new_id;
    commentid := new_id;
    RETURN NEXT;
END;
$$;

-- dbo.RatingComment_Update @CommentId, @Comment
CREATE OR REPLACE FUNCTION RatingComment_Update(commentid integer, comment text DEFAULT NULL)
RETURNS TABLE(return_value integer) LANGUAGE sql AS $$
    UPDATE rating_comment c SET comment_text = coalesce(comment, '') WHERE c.comment_id = commentid;
    SELECT 0;
$$;

-- ---------------------------------------------------------------------------------------------
-- User accounts

-- UserAccount_Get @LobUserId -> the account (0 rows: the code then calls UserAccount_Add)
CREATE OR REPLACE FUNCTION UserAccount_Get(lobuserid text)
RETURNS SETOF user_account_row LANGUAGE sql STABLE AS $$
    SELECT * FROM user_account_row v WHERE lower(v."LobUserId") = lower(lobuserid);
$$;

-- dbo.UserAccount_Add @LobUserId, @DisplayName, @JobRole -> the new account
-- (an existing account gets the new name and role and is returned)
CREATE OR REPLACE FUNCTION UserAccount_Add(lobuserid text, displayname text DEFAULT NULL,
                                           jobrole text DEFAULT NULL)
RETURNS SETOF user_account_row LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO user_account (lob_user_id, display_name, job_role)
    VALUES (lobuserid, coalesce(displayname, ''), coalesce(jobrole, ''))
    ON CONFLICT ((lower(lob_user_id))) DO UPDATE
       SET display_name = EXCLUDED.display_name, job_role = EXCLUDED.job_role;
    RETURN QUERY SELECT * FROM user_account_row v WHERE lower(v."LobUserId") = lower(lobuserid);
END;
$$;

-- UserAccounts_Get @Namespace, @ItemId -> accounts that rated the item
CREATE OR REPLACE FUNCTION UserAccounts_Get(namespace text, itemid text)
RETURNS SETOF user_account_row LANGUAGE sql STABLE AS $$
    SELECT v.* FROM user_account_row v
     WHERE EXISTS (SELECT 1 FROM rating r WHERE r.account_id = v."AccountId"
                      AND r.content_source = namespace AND r.item_id = itemid)
     ORDER BY v."AccountId";
$$;
