/* Stand-in for the DICOM server's native DSRSVCP.dll connection check, which cannot be had here.
 * CheckConnectionStr answers 0 when the SQLite file (lpPath) or, with no path, the ODBC
 * connection string (lpString) opens as the DICOM server's database, i.e. its CONFIGURATION and
 * DICOM_FILES tables can be read; another value otherwise, with the reason (the SQLite or ODBC
 * error text) written into lpMessage, the caller's buffer of MESSAGE_SIZE bytes, when it is given.
 * libsqlite3 and unixODBC are loaded at run time, so no development package is needed to build it. */
#include <dlfcn.h>
#include <stddef.h>
#include <string.h>

#define MESSAGE_SIZE 1024

#define CHECK_SQL "SELECT count(*) FROM CONFIGURATION"
#define CHECK_SQL2 "SELECT count(*) FROM DICOM_FILES"

static void set_message(char *message, const char *text)
{
    if (message && text)
    {
        strncpy(message, text, MESSAGE_SIZE - 1);
        message[MESSAGE_SIZE - 1] = 0;
    }
}

static int check_sqlite(const char *path, char *message)
{
    void *lib = dlopen("libsqlite3.so.0", RTLD_NOW);
    if (!lib)
    {
        set_message(message, dlerror());
        return 2;
    }
    int (*open_v2)(const char *, void **, int, const char *) = dlsym(lib, "sqlite3_open_v2");
    int (*exec)(void *, const char *, void *, void *, char **) = dlsym(lib, "sqlite3_exec");
    int (*close_db)(void *) = dlsym(lib, "sqlite3_close");
    const char *(*errmsg)(void *) = dlsym(lib, "sqlite3_errmsg");
    void *db = NULL;
    int rc = 3;
    if (open_v2 && exec && close_db && errmsg)
    {
        /* 0x2 = SQLITE_OPEN_READWRITE: a missing file is not created */
        rc = open_v2(path, &db, 0x2, NULL);
        if (rc == 0)
            rc = exec(db, CHECK_SQL, NULL, NULL, NULL);
        if (rc == 0)
            rc = exec(db, CHECK_SQL2, NULL, NULL, NULL);
        if (rc != 0)
            set_message(message, errmsg(db));                      /* "out of memory" without a handle */
        if (db)
            close_db(db);
    }
    dlclose(lib);
    return rc == 0 ? 0 : 3;
}

static int check_odbc(const char *connStr, char *message)
{
    void *lib = dlopen("libodbc.so.2", RTLD_NOW);
    if (!lib)
    {
        set_message(message, dlerror());
        return 2;
    }
    short (*alloc)(short, void *, void **) = dlsym(lib, "SQLAllocHandle");
    short (*setenv)(void *, int, void *, int) = dlsym(lib, "SQLSetEnvAttr");
    short (*connect)(void *, void *, const char *, short, char *, short, short *, unsigned short) = dlsym(lib, "SQLDriverConnect");
    short (*execdirect)(void *, const char *, int) = dlsym(lib, "SQLExecDirect");
    short (*closecursor)(void *) = dlsym(lib, "SQLCloseCursor");
    short (*disconnect)(void *) = dlsym(lib, "SQLDisconnect");
    short (*freeh)(short, void *) = dlsym(lib, "SQLFreeHandle");
    short (*diag)(short, void *, short, char *, int *, char *, short, short *) = dlsym(lib, "SQLGetDiagRec");
    char state[6];
    int native;
    short length;
    int rc = 3;
    void *env = NULL, *dbc = NULL, *stmt = NULL;
    if (alloc && setenv && connect && execdirect && closecursor && disconnect && freeh && diag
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
                    if (rc != 0 && message)                        /* the statement's error */
                        diag(3, stmt, 1, state, &native, message, MESSAGE_SIZE, &length);
                    freeh(3, stmt);
                }
                disconnect(dbc);
            }
            else if (message)                                      /* the connection's error */
                diag(2, dbc, 1, state, &native, message, MESSAGE_SIZE, &length);
            freeh(2, dbc);
        }
        freeh(1, env);
    }
    dlclose(lib);
    return rc;
}

int CheckConnectionStr(const char *lpString, const char *lpPath, void *lpMessage)
{
    if (lpPath && lpPath[0])
        return check_sqlite(lpPath, lpMessage);
    if (lpString && lpString[0])
        return check_odbc(lpString, lpMessage);
    set_message(lpMessage, "No connection string or database file");
    return 1;
}
