-- Download tracker tables and dbo.RegisterDownload for PostgreSQL 15, as 008's LINQ to SQL
-- DownloadItemsDataContext calls it through the SQL Server stand-in (stubs/SqlServer):
--   EXEC @RETURN_VALUE = [dbo].[RegisterDownload] @UserId, @ItemUrl, @SiteUrl, @ListId, @ItemId, @TransferMode
-- becomes SELECT * FROM registerdownload(userid => ..., ...). The result row has the columns of
-- the mapped class DownloadItem ([Table(Name="dbo.DownloadItem")]); the code reads TotalDownloads
-- and UniqueDownloads of the first row. LINQ to SQL matches column names case-insensitively and
-- needs every mapped column present.
-- Loaded into the same database as 004's RatingStore.sql ("RatingStore", the DataContext's
-- [Database(Name="RatingStore")] and the catalog of 008's default connection strings).
-- Re-runnable: tables IF NOT EXISTS, function CREATE OR REPLACE.

-- One row per tracked list item (dbo.DownloadItem).
CREATE TABLE IF NOT EXISTS download_item (
    download_item_id serial PRIMARY KEY,
    list_id          uuid NOT NULL,
    list_item_id     integer NOT NULL,
    url              text NOT NULL,
    site             text NOT NULL,
    total_downloads  integer NOT NULL DEFAULT 0,
    unique_downloads integer NOT NULL DEFAULT 0,
    last_download    timestamp NOT NULL DEFAULT localtimestamp,
    deleted          boolean NOT NULL DEFAULT false,
    UNIQUE (list_id, list_item_id)
);

-- One row per registered download, for the unique-user count.
CREATE TABLE IF NOT EXISTS download_log (
    download_log_id  serial PRIMARY KEY,
    download_item_id integer NOT NULL REFERENCES download_item (download_item_id) ON DELETE CASCADE,
    user_id          text NOT NULL,
    transfer_mode    text NOT NULL DEFAULT '',
    downloaded       timestamp NOT NULL DEFAULT localtimestamp
);
CREATE INDEX IF NOT EXISTS download_log_item_user ON download_log (download_item_id, lower(user_id));

-- dbo.RegisterDownload @UserId, @ItemUrl, @SiteUrl, @ListId, @ItemId, @TransferMode
-- Records one download of the item (found by list id and item id; its url and site are refreshed)
-- and returns the item's row: TotalDownloads counts every download, UniqueDownloads the distinct
-- users (compared case-insensitively, as SQL Server would).
CREATE OR REPLACE FUNCTION RegisterDownload(userid text, itemurl text, siteurl text, listid uuid,
                                            itemid integer, transfermode text DEFAULT NULL)
RETURNS TABLE("DownloadItemId" integer, "ListId" uuid, "ItemId" integer, "Url" text, "Site" text,
              "TotalDownloads" integer, "UniqueDownloads" integer, "LastDownload" timestamp,
              "Delete" boolean)
LANGUAGE plpgsql AS $$
DECLARE
    d_id integer;
BEGIN
    INSERT INTO download_item AS d (list_id, list_item_id, url, site)
    VALUES (listid, itemid, coalesce(itemurl, ''), coalesce(siteurl, ''))
    ON CONFLICT (list_id, list_item_id) DO UPDATE
       SET url     = coalesce(itemurl, d.url),
           site    = coalesce(siteurl, d.site),
           deleted = false
    RETURNING d.download_item_id INTO d_id;

    INSERT INTO download_log (download_item_id, user_id, transfer_mode)
    VALUES (d_id, coalesce(userid, ''), coalesce(transfermode, ''));

    UPDATE download_item d
       SET total_downloads  = (SELECT count(*) FROM download_log l WHERE l.download_item_id = d_id),
           unique_downloads = (SELECT count(DISTINCT lower(l.user_id)) FROM download_log l
                                WHERE l.download_item_id = d_id),
           last_download    = localtimestamp
     WHERE d.download_item_id = d_id;

    RETURN QUERY
    SELECT d.download_item_id, d.list_id, d.list_item_id, d.url, d.site,
           d.total_downloads, d.unique_downloads, d.last_download, d.deleted
      FROM download_item d WHERE d.download_item_id = d_id;
END;
$$;
