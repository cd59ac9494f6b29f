/* Stand-in for the DICOM server's native DSRSVCP.dll connection check, which cannot be had here.
 * CheckConnectionStr answers 0 when the SQLite file (lpPath) or, with no path, the ODBC
 * connection string (lpString) opens as the DICOM server's database, i.e. its CONFIGURATION and
 * DICOM_FILES tables can be read; another value otherwise. libsqlite3 and unixODBC are loaded at
 * run time, so no development package is needed to build it. lpMessage is not written. */
#include <dlfcn.h>
#include <stddef.h>

#define CHECK_SQL "SELECT count(*) FROM CONFIGURATION"
#define CHECK_SQL2 "SELECT count(*) FROM DICOM_FILES"

static int check_sqlite(const char *path)
{
    void *lib = dlopen("libsqlite3.so.0", RTLD_NOW);
    if (!lib)
        return 2;
    int (*open_v2)(const char *, void **, int, const char *) = dlsym(lib, "sqlite3_open_v2");
    int (*exec)(void *, const char *, void *, void *, char **) = dlsym(lib, "sqlite3_exec");
    int (*close_db)(void *) = dlsym(lib, "sqlite3_close");
    void *db = NULL;
    int rc = 3;
    if (open_v2 && exec && close_db)
    {
        /* 0x2 = SQLITE_OPEN_READWRITE: a missing file is not created */
        rc = open_v2(path, &db, 0x2, NULL);
        if (rc == 0)
            rc = exec(db, CHECK_SQL, NULL, NULL, NULL);
        if (rc == 0)
            rc = exec(db, CHECK_SQL2, NULL, NULL, NULL);
        if (db)
            close_db(db);
    }
    dlclose(lib);
    return rc == 0 ? 0 : 3;
}

static int check_odbc(const char *connStr)
{
    void *lib = dlopen("libodbc.so.2", RTLD_NOW);
    if (!lib)
        return 2;
    short (*alloc)(short, void *, void **) = dlsym(lib, "SQLAllocHandle");
    short (*setenv)(void *, int, void *, int) = dlsym(lib, "SQLSetEnvAttr");
    short (*connect)(void *, void *, const char *, short, char *, short, short *, unsigned short) = dlsym(lib, "SQLDriverConnect");
    short (*execdirect)(void *, const char *, int) = dlsym(lib, "SQLExecDirect");
    short (*closecursor)(void *) = dlsym(lib, "SQLCloseCursor");
    short (*disconnect)(void *) = dlsym(lib, "SQLDisconnect");
    short (*freeh)(short, void *) = dlsym(lib, "SQLFreeHandle");
    int rc = 3;
    void *env = NULL, *dbc = NULL, *stmt = NULL;
    if (alloc && setenv && connect && execdirect && closecursor && disconnect && freeh
        && (alloc(1, NULL, &env) & ~1) == 0)                       /* SQL_HANDLE_ENV */
    {
        setenv(env, 200, (void *)3, 0);                            /* ODBC 3 */
        if ((alloc(2, env, &dbc) & ~1) == 0)                       /* SQL_HANDLE_DBC */
        {
            if ((connect(dbc, NULL, connStr, -3, NULL, 0, NULL, 0) & ~1) == 0)
            {
                if ((alloc(3, dbc, &stmt) & ~1) == 0)              /* SQL_HANDLE_STMT */
                {
                    if ((execdirect(stmt, CHECK_SQL, -3) & ~1) == 0)
                    {
                        closecursor(stmt);
                        if ((execdirect(stmt, CHECK_SQL2, -3) & ~1) == 0)
                            rc = 0;
                    }
                    freeh(3, stmt);
                }
                disconnect(dbc);
            }
            freeh(2, dbc);
        }
        freeh(1, env);
    }
    dlclose(lib);
    return rc;
}

int CheckConnectionStr(const char *lpString, const char *lpPath, void *lpMessage)
{
    (void)lpMessage;
    if (lpPath && lpPath[0])
        return check_sqlite(lpPath);
    if (lpString && lpString[0])
        return check_odbc(lpString);
    return 1;
}
