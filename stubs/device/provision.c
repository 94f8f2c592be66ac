/* Stand-in for the Windows CE device: cfgmgr1qa.dll. Applies a wap-provisioningdoc's Registry
 * characteristics to the stand-in registry and answers its parm-query elements from it. */
#include "device.h"
#include <ctype.h>
#include <strings.h>

typedef struct node {
    char *name, **attrs;            /* attrs: name, value, name, value, ..., NULL */
    struct node **children;
    int attrCount, childCount;
} node;

static void free_node(node *n)
{
    if (!n) return;
    for (int i = 0; i < n->childCount; i++) free_node(n->children[i]);
    for (int i = 0; i < 2 * n->attrCount; i++) free(n->attrs[i]);
    free(n->attrs); free(n->children); free(n->name); free(n);
}

static const char *attr(node *n, const char *name)
{
    for (int i = 0; i < n->attrCount; i++)
        if (strcmp(n->attrs[2 * i], name) == 0) return n->attrs[2 * i + 1];
    return NULL;
}

static void set_attr(node *n, const char *name, const char *value)
{
    for (int i = 0; i < n->attrCount; i++)
        if (strcmp(n->attrs[2 * i], name) == 0) { free(n->attrs[2 * i + 1]); n->attrs[2 * i + 1] = strdup(value); return; }
    n->attrs = realloc(n->attrs, sizeof(char *) * 2 * (n->attrCount + 1));
    n->attrs[2 * n->attrCount] = strdup(name);
    n->attrs[2 * n->attrCount++ + 1] = strdup(value);
}

static char *unescape(const char *s, size_t len)
{
    static const char *names[] = { "&amp;", "&lt;", "&gt;", "&quot;", "&apos;" }, chars[] = "&<>\"'";
    char *out = malloc(len + 1), *o = out;
    for (size_t i = 0; i < len;) {
        int k = -1;
        for (int j = 0; j < 5 && s[i] == '&'; j++)
            if (strncmp(s + i, names[j], strlen(names[j])) == 0) k = j;
        if (k >= 0) { *o++ = chars[k]; i += strlen(names[k]); }
        else *o++ = s[i++];
    }
    *o = 0;
    return out;
}

static const char *skip_misc(const char *p)
{
    for (;;) {
        while (*p && *p != '<') p++;                  /* text between elements is not used */
        if (strncmp(p, "<?", 2) == 0) { p = strstr(p, "?>"); if (!p) return NULL; p += 2; }
        else if (strncmp(p, "<!--", 4) == 0) { p = strstr(p, "-->"); if (!p) return NULL; p += 3; }
        else return p;
    }
}

/* Parses one element at p (which points at '<'); NULL when the text is not well formed. */
static node *parse(const char **at)
{
    const char *p = *at + 1, *start = p;
    if (!isalpha((unsigned char)*p)) return NULL;
    while (*p && !isspace((unsigned char)*p) && *p != '>' && *p != '/') p++;
    node *n = calloc(1, sizeof(node));
    n->name = strndup(start, (size_t)(p - start));
    for (;;) {
        while (isspace((unsigned char)*p)) p++;
        if (*p == '/' && p[1] == '>') { *at = p + 2; return n; }
        if (*p == '>') { p++; break; }
        start = p;
        while (*p && *p != '=' && !isspace((unsigned char)*p) && *p != '>') p++;
        const char *nameEnd = p;
        while (isspace((unsigned char)*p)) p++;
        if (*p != '=' || nameEnd == start) { free_node(n); return NULL; }
        p++;
        while (isspace((unsigned char)*p)) p++;
        char quote = *p;
        const char *end = (quote == '"' || quote == '\'') ? strchr(p + 1, quote) : NULL;
        if (!end) { free_node(n); return NULL; }
        char *name = strndup(start, (size_t)(nameEnd - start)), *value = unescape(p + 1, (size_t)(end - p - 1));
        set_attr(n, name, value);
        free(name); free(value);
        p = end + 1;
    }
    for (;;) {
        p = skip_misc(p);
        if (!p || !*p) { free_node(n); return NULL; }
        if (p[1] == '/') {
            size_t len = strlen(n->name);
            if (strncmp(p + 2, n->name, len) != 0) { free_node(n); return NULL; }
            p += 2 + len;
            while (isspace((unsigned char)*p)) p++;
            if (*p != '>') { free_node(n); return NULL; }
            *at = p + 1;
            return n;
        }
        node *c = parse(&p);
        if (!c) { free_node(n); return NULL; }
        n->children = realloc(n->children, sizeof(node *) * (n->childCount + 1));
        n->children[n->childCount++] = c;
    }
}

static void append(char **out, size_t *len, const char *s)
{
    size_t n = strlen(s);
    *out = realloc(*out, *len + n + 1);
    memcpy(*out + *len, s, n + 1);
    *len += n;
}

static void write_node(node *n, char **out, size_t *len)
{
    append(out, len, "<"); append(out, len, n->name);
    for (int i = 0; i < n->attrCount; i++) {
        append(out, len, " "); append(out, len, n->attrs[2 * i]); append(out, len, "=\"");
        for (const char *c = n->attrs[2 * i + 1]; *c; c++) {
            char one[2] = { *c, 0 };
            append(out, len, *c == '&' ? "&amp;" : *c == '<' ? "&lt;" : *c == '>' ? "&gt;" : *c == '"' ? "&quot;" : one);
        }
        append(out, len, "\"");
    }
    if (!n->childCount) { append(out, len, "/>"); return; }
    append(out, len, ">");
    for (int i = 0; i < n->childCount; i++) write_node(n->children[i], out, len);
    append(out, len, "</"); append(out, len, n->name); append(out, len, ">");
}

static int root_of(const char *path, const char **rest)
{
    static const struct { const char *name; uint32_t root; } roots[] = {
        { "HKCR", 0x80000000u }, { "HKCU", 0x80000001u }, { "HKLM", 0x80000002u }, { "HKU", 0x80000003u } };
    for (int i = 0; i < 4; i++) {
        size_t n = strlen(roots[i].name);
        if (strncasecmp(path, roots[i].name, n) == 0 && (path[n] == '\\' || !path[n])) {
            *rest = path[n] ? path + n + 1 : "";
            return (int)i;
        }
    }
    return -1;
}

/* One key's characteristic: its parms set values, its parm-queries are answered, nested ones go deeper. */
static int apply_key(node *k, const char *path, int process)
{
    const char *sub;
    int root = root_of(path, &sub);
    if (root < 0) return ERROR_INVALID_DATA;
    for (int i = 0; i < k->childCount; i++) {
        node *c = k->children[i];
        const char *name = attr(c, "name"), *type = attr(c, "type");
        if (strcmp(c->name, "characteristic") == 0 && type) {
            char *deeper = malloc(strlen(path) + strlen(type) + 2);
            sprintf(deeper, "%s\\%s", path, type);
            int r = apply_key(c, deeper, process);
            free(deeper);
            if (r) return r;
        } else if (strcmp(c->name, "parm") == 0 && name && process) {
            const char *value = attr(c, "value"), *datatype = attr(c, "datatype");
            if (!value) return ERROR_INVALID_DATA;
            if (datatype && strcmp(datatype, "integer") == 0) {
                uint32_t v = (uint32_t)strtoul(value, NULL, 10);
                registry_set(0x80000000u + root, sub, name, 4, &v, 4);
            } else if (!datatype || strcmp(datatype, "string") == 0) {
                size_t n;
                uint16_t *w = u8_to_u16(value, &n);
                registry_set(0x80000000u + root, sub, name, 1, w, (uint32_t)((n + 1) * 2));
                free(w);
            } else return ERROR_INVALID_DATA;
        } else if (strcmp(c->name, "parm-query") == 0 && name) {
            uint32_t type32, size = 0;
            char text[32];
            if (registry_get(0x80000000u + root, sub, name, &type32, NULL, &size) != ERROR_SUCCESS) return ERROR_FILE_NOT_FOUND;
            unsigned char *data = calloc(size + 2, 1);
            registry_get(0x80000000u + root, sub, name, &type32, data, &size);
            free(c->name);
            c->name = strdup("parm");
            if (type32 == 4 && size == 4) {
                snprintf(text, sizeof text, "%u", *(uint32_t *)data);
                set_attr(c, "value", text);
                set_attr(c, "datatype", "integer");
            } else {
                char *s = u16_to_u8((uint16_t *)data);
                set_attr(c, "value", s);
                set_attr(c, "datatype", "string");
                free(s);
            }
            free(data);
        }
    }
    return 0;
}

EXPORT uint32_t ProcessConfigDocumentCore(const char *document, uint32_t flags, uint16_t **result)
{
    const char *p = skip_misc(document ? document : "");
    node *doc = (p && *p) ? parse(&p) : NULL;
    if (doc && skip_misc(p) && *skip_misc(p)) { free_node(doc); doc = NULL; }
    if (!doc || strcmp(doc->name, "wap-provisioningdoc") != 0) { free_node(doc); return ERROR_INVALID_DATA; }
    int r = 0;
    for (int i = 0; i < doc->childCount && !r; i++) {
        node *csp = doc->children[i];
        const char *type = attr(csp, "type");
        if (strcmp(csp->name, "characteristic") != 0 || !type || strcmp(type, "Registry") != 0) continue;
        for (int j = 0; j < csp->childCount && !r; j++) {
            const char *path = attr(csp->children[j], "type");
            if (strcmp(csp->children[j]->name, "characteristic") == 0 && path)
                r = apply_key(csp->children[j], path, flags & 1);
        }
    }
    if (r == 0) {
        char *out = NULL;
        size_t len = 0;
        write_node(doc, &out, &len);
        *result = u8_to_u16(out, NULL);
        free(out);
    }
    free_node(doc);
    return (uint32_t)r;
}

EXPORT uint32_t DMLocalFree(void **pointer)
{
    free(*pointer);
    *pointer = NULL;
    return 0;
}
