/*
 * Writes an asset catalog to bundle.ver in the persistent cache and reads it back through
 * AssetDBReader. WriteCatalog stores one buffer asset, with its version, size, storage and content
 * hash, under version code 42. The tests check a full read and its asset's cached file, and a read
 * filtered to other asset types. They also check that a catalog header with a newer encode version
 * throws and that a missing catalog file reads false.
 */
using System;
using System.IO;
using pure.assetdb;
using pure.refactor.serialize;
using pure.utils.fileTools;
using HashCode = pure.utils.mathTools.HashCode;
using Xunit;

[Collection("engine")]
public class AssetTests
{
    static string Catalog => FileTools.persistentCachePath + "/bundle.ver";

    static AssetDB WriteCatalog(byte[] content)
    {
        var db = new AssetDB { versionCode = 42 };
        db.Add(AssetType.Buffer, new Asset_Buffer
        {
            file = "cfg/a.bytes", version = 7, fileSize = content.Length, storge = AssetStorge.Persist,
            hashCode = HashCode.Parse(FileHash.ComputeMD5(content)),
        });
        db.Write(Catalog);
        return db;
    }

    [Fact]
    public void Catalog_written_is_read_back_and_its_asset_reads_its_cached_file()
    {
        Engine.Start();
        var content = new byte[] { 1, 2, 3, 4 };
        WriteCatalog(content);
        Assert.True(AssetDBReader.ReadCurrent(out var db));
        Assert.Equal(42, db.versionCode);
        Assert.False(db.partRead);
        var a = db.SelectOne<Asset_Buffer>(AssetType.Buffer, "cfg/a.bytes");
        Assert.NotNull(a);
        Assert.Equal(7, a.version);
        Assert.Equal(AssetStorge.Persist, a.storge);
        Assert.Equal(HashCode.Parse(FileHash.ComputeMD5(content)), a.hashCode);
        // The cached copy is stored zipped under the file name plus ".{hashCode}", and Read must
        // give back the unzipped bytes.
        FileTools.WriteFile($"{FileTools.persistentCachePath}/cfg/a.bytes.{a.hashCode}", ByteArrayTools.Zip(content, 0, content.Length));
        a.Read();
        Assert.True(a.available);
        Assert.Equal(content, a.buffer);
    }

    [Fact]
    public void Filtered_catalog_skips_other_sheets_and_refuses_to_be_saved()
    {
        Engine.Start();
        WriteCatalog(new byte[] { 9 });
        // Only Lua sheets are read, so the catalog is marked as partly read and its Buffer sheet
        // stays empty.
        Assert.True(AssetDBReader.ReadCurrent(new[] { AssetType.Lua }, out var part));
        Assert.True(part.partRead);
        Assert.Equal(0, part.Sheet(AssetType.Buffer).size);
        // Writing a partly read catalog throws, even to a different file.
        Assert.ThrowsAny<Exception>(() => part.Write(Catalog + ".part"));
    }

    [Fact]
    public void Catalog_of_unknown_version_is_rejected_and_missing_one_reads_false()
    {
        Engine.Start();
        var w = new ByteWriter();
        w.WriteUint(AssetDB.MAGIC_CODE);
        // The header carries the magic code and ENCODE_VERSION + 1, so the reader meets a version
        // newer than it knows.
        w.WriteInt(AssetDB.ENCODE_VERSION + 1);
        w.Compress();
        FileTools.WriteFile(Catalog, w.ToBuffer());
        Assert.ThrowsAny<Exception>(() => AssetDBReader.ReadCurrent(out _));
        File.Delete(Catalog);
        // Once the catalog file is deleted, ReadCurrent returns false instead of throwing.
        Assert.False(AssetDBReader.ReadCurrent(out _));
    }
}
