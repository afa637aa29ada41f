/* Stand-in for pssdk.dll: user filters (Bpf*). A filter is a classic BPF program (A, X, 16 memory
 * cells, plus BPF_MARK) that is checked, run over packet bytes, stored in the HNBPF_PROGRAMM layout
 * and compiled from or decompiled to the stand-in's own assembler text (see ../../README.md). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <arpa/inet.h>
#include "pssdk.h"

/* Opcode parts, as HNBpfInst names them */
enum {
	LD = 0, LDX = 1, ST = 2, STX = 3, ALU = 4, JMP = 5, RET = 6, MISC = 7,
	W = 0, H = 8, B = 0x10, IMM = 0, ABS = 0x20, IND = 0x40, MEM = 0x60, LEN = 0x80, MSH = 0xA0,
	ADD = 0, SUB = 0x10, MUL = 0x20, DIV = 0x30, OR = 0x40, AND = 0x50, LSH = 0x60, RSH = 0x70, NEG = 0x80,
	JA = 0, JEQ = 0x10, JGT = 0x20, JGE = 0x30, JSET = 0x40, K = 0, X = 8, A = 0x10,
	TAX = 0, TXA = 0x80, HTONL = 0x10, HTONS = 0x20, MARK = 0x100,
	MEMWORDS = 16, MAXLINE = 1024, MAXID = 32
};

typedef struct { uint16_t code; uint8_t jt, jf; uint32_t k; } insn_t;	/* 8 bytes, as stored */
typedef struct { char name[MAXID + 1]; uint32_t value; } def_t;

typedef struct {
	insn_t *prog;
	int n, err, fast;
	def_t *defs;
	int ndefs;
	int (*on_err)(void *Param, int ErrType, int Err, int Line, int Pos);
	void *param;
} bpf_t;

#define FTR(h)	((bpf_t *)(h))

EXPORT void *BpfCreate(void) { bpf_t *f = calloc(1, sizeof(bpf_t)); if (f) f->err = -1; return f; }

EXPORT int BpfDestroy(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	free(FTR(h)->prog); free(FTR(h)->defs); free(h);
	return HNERR_OK;
}

EXPORT int BpfGetInstructionsCount(void *h) { return h ? FTR(h)->n : 0; }
EXPORT int BpfGetProgrammSize(void *h) { return h ? 4 + 8 * FTR(h)->n : 0; }
EXPORT int BpfGetErrInstruction(void *h) { return h ? FTR(h)->err : -1; }
HANDLE_BOOL(bpf_t, BpfGetUseFastBPF, BpfSetUseFastBPF, fast)

EXPORT void *BpfSetOnBPFAsmError(void *h, int (*cb)(void *, int, int, int, int), void *param)
{
	if (!h) return NULL;
	void *old = (void *)FTR(h)->on_err;
	FTR(h)->on_err = cb;
	FTR(h)->param = param;
	return old;
}

EXPORT int BpfClear(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	free(FTR(h)->prog);
	FTR(h)->prog = NULL;
	FTR(h)->n = 0;
	return HNERR_OK;
}

static void set_prog(bpf_t *f, insn_t *prog, int n)
{
	free(f->prog);
	f->prog = prog;
	f->n = n;
}

EXPORT int BpfAddJmp(void *h, int16_t code, int32_t k, int16_t jt, int16_t jf)
{
	if (!h) return HNERR_INVALID_HANDLE;
	if (jt < 0 || jt > 255 || jf < 0 || jf > 255) return HNERR_JMP_TO_LONG;
	bpf_t *f = h;
	f->prog = realloc(f->prog, (f->n + 1) * sizeof(insn_t));
	f->prog[f->n++] = (insn_t){ (uint16_t)code, jt, jf, (uint32_t)k };
	return HNERR_OK;
}

EXPORT int BpfAddCmd(void *h, int16_t code, int32_t k) { return BpfAddJmp(h, code, k, 0, 0); }

/* Whether code is an instruction of the machine */
static int known(uint16_t c)
{
	int mode = c & 0xE0, op = c & 0xF0;
	if (c > 0xFF) return 0;
	switch (c & 7) {
	case LD: return mode == ABS || mode == IND ? (c & 0x18) != 0x18 : (c & 0x18) == W && (mode == IMM || mode == LEN || mode == MEM);
	case LDX: return c == (LDX|W|IMM) || c == (LDX|W|LEN) || c == (LDX|W|MEM) || c == (LDX|B|MSH);
	case ST: case STX: return c < 8;
	case ALU: return op <= RSH || c == (ALU|NEG);
	case JMP: return c == (JMP|JA) || (op >= JEQ && op <= JSET);
	case RET: return c == (RET|K) || c == (RET|A);
	default: return c == (MISC|TAX) || c == (MISC|TXA) || c == (MISC|HTONL) || c == (MISC|HTONS);
	}
}

static int check(bpf_t *f, const insn_t *p, int n)
{
	if (!n) return f->err = -1, HNERR_NO_PROGRAMM;
	for (int i = 0; i < n; i++) {
		uint16_t c = p[i].code;
		int res = HNERR_OK;
		if (c == MARK) continue;
		if (!known(c)) res = HNERR_WRONG_INSTRUCTION;
		else if ((c == (LD|W|MEM) || c == (LDX|W|MEM) || c == ST || c == STX) && p[i].k >= MEMWORDS) res = HNERR_WORK_MEM;
		else if (c == (ALU|DIV|K) && !p[i].k) res = HNERR_DIVIDE_BY_ZERO;
		else if (c == (JMP|JA) ? p[i].k >= (uint32_t)(n - i - 1)
			: (c & 7) == JMP && (p[i].jt >= n - i - 1 || p[i].jf >= n - i - 1)) res = HNERR_JMP_TO_LONG;
		if (res) return f->err = i, res;
	}
	if ((p[n - 1].code & 7) != RET || p[n - 1].code == MARK) return f->err = n - 1, HNERR_NO_RET;
	f->err = -1;
	return HNERR_OK;
}

EXPORT int BpfCheckFilter(void *h)
{
	return h ? check(FTR(h), FTR(h)->prog, FTR(h)->n) : HNERR_INVALID_HANDLE;
}

/* The fast form is the checked program, run by the same machine. */
EXPORT int BpfCompileToFastBPF(void *h) { return BpfCheckFilter(h); }

static int load(const uint8_t *p, uint32_t len, uint32_t at, int size, uint32_t *v)
{
	if (at > len || len - at < (uint32_t)size) return 0;
	*v = size == 4 ? (uint32_t)p[at] << 24 | p[at + 1] << 16 | p[at + 2] << 8 | p[at + 3]
		: size == 2 ? (uint32_t)(p[at] << 8 | p[at + 1]) : p[at];
	return 1;
}

/* Runs the program over len bytes of a packet: what its RET returns, 0 (rejected) where it goes
 * wrong. A BPF_MARK stores its k in *mark. */
static uint32_t run(const insn_t *f, int n, const uint8_t *p, uint32_t len, uint32_t *mark)
{
	uint32_t a = 0, x = 0, m[MEMWORDS] = { 0 }, v;
	for (int pc = 0; pc >= 0 && pc < n; pc++) {
		const insn_t *i = &f[pc];
		uint32_t k = i->k, src = i->code & X ? x : k;
		int size = (i->code & 0x18) == B ? 1 : (i->code & 0x18) == H ? 2 : 4;
		if (i->code == MARK) { if (mark) *mark = k; continue; }
		switch (i->code & 7) {
		case LD:
			switch (i->code & 0xE0) {
			case IMM: a = k; break;
			case LEN: a = len; break;
			case MEM: if (k >= MEMWORDS) return 0; a = m[k]; break;
			case ABS: if (!load(p, len, k, size, &a)) return 0; break;
			case IND: if (!load(p, len, x + k, size, &a)) return 0; break;
			default: return 0;
			}
			break;
		case LDX:
			switch (i->code & 0xE0) {
			case IMM: x = k; break;
			case LEN: x = len; break;
			case MEM: if (k >= MEMWORDS) return 0; x = m[k]; break;
			case MSH: if (!load(p, len, k, 1, &v)) return 0; x = (v & 0xF) << 2; break;
			default: return 0;
			}
			break;
		case ST: case STX:
			if (k >= MEMWORDS) return 0;
			m[k] = (i->code & 7) == ST ? a : x;
			break;
		case ALU:
			switch (i->code & 0xF0) {
			case ADD: a += src; break;
			case SUB: a -= src; break;
			case MUL: a *= src; break;
			case DIV: if (!src) return 0; a /= src; break;
			case OR: a |= src; break;
			case AND: a &= src; break;
			case LSH: a = src < 32 ? a << src : 0; break;
			case RSH: a = src < 32 ? a >> src : 0; break;
			case NEG: a = -a; break;
			default: return 0;
			}
			break;
		case JMP:
			switch (i->code & 0xF0) {
			case JA: if (k >= (uint32_t)n) return 0; pc += k; break;
			case JEQ: pc += a == src ? i->jt : i->jf; break;
			case JGT: pc += a > src ? i->jt : i->jf; break;
			case JGE: pc += a >= src ? i->jt : i->jf; break;
			case JSET: pc += a & src ? i->jt : i->jf; break;
			default: return 0;
			}
			break;
		case RET:
			return i->code & A ? a : k;
		default:
			switch (i->code & 0xF8) {
			case TAX: x = a; break;
			case TXA: a = x; break;
			case HTONL: a = htonl(a); break;
			case HTONS: a = htons((uint16_t)a); break;
			default: return 0;
			}
		}
	}
	return 0;
}

uint32_t bpf_filter(void *h, const uint8_t *p, uint32_t len, uint32_t *mark)
{
	return run(FTR(h)->prog, FTR(h)->n, p, len, mark);
}

EXPORT int BpfCheckPacket(void *h, const uint8_t *p, int size)
{
	if (!h || !p || size < 0) return 0;
	return (int)bpf_filter(h, p, size, NULL);
}

/* Storage: a 4-byte count, then 8 bytes an instruction (code, jt, jf, k) */
EXPORT int BpfSaveToMemory(void *h, uint8_t *buf, int size)
{
	if (!h) return HNERR_INVALID_HANDLE;
	if (!buf) return HNERR_ADDR_ERR;
	if (size < BpfGetProgrammSize(h)) return HNERR_BUFFER_TOO_SMALL;
	uint32_t n = FTR(h)->n;
	memcpy(buf, &n, 4);
	memcpy(buf + 4, FTR(h)->prog, 8 * n);
	return HNERR_OK;
}

EXPORT int BpfLoadFromMemory(void *h, const uint8_t *buf, int size)
{
	uint32_t n;
	if (!h) return HNERR_INVALID_HANDLE;
	if (!buf) return HNERR_ADDR_ERR;
	if (size < 4 || (memcpy(&n, buf, 4), n > (uint32_t)(size - 4) / 8)) return HNERR_FLT_BAD_LEN;
	insn_t *prog = malloc(8 * n + 1);
	memcpy(prog, buf + 4, 8 * n);
	set_prog(h, prog, n);
	return HNERR_OK;
}

/* The whole file in a new buffer (free it), NULL if it can't be read */
static char *read_file(const char *name, long *len)
{
	FILE *fp = name ? fopen(name, "rb") : NULL;
	if (!fp) return NULL;
	fseek(fp, 0, SEEK_END);
	*len = ftell(fp);
	rewind(fp);
	char *s = malloc(*len + 1);
	if (fread(s, 1, *len, fp) != (size_t)*len) { free(s); s = NULL; }
	else s[*len] = 0;
	fclose(fp);
	return s;
}

static int write_file(const char *name, const void *data, size_t len)
{
	FILE *fp = name ? fopen(name, "wb") : NULL;
	int ok = fp && fwrite(data, 1, len, fp) == len;
	if (fp && fclose(fp)) ok = 0;
	return ok;
}

EXPORT int BpfLoadFromFile(void *h, const char *name)
{
	long len;
	if (!h) return HNERR_INVALID_HANDLE;
	char *s = read_file(name, &len);
	int res = !s || !len || BpfLoadFromMemory(h, (uint8_t *)s, len) ? HNERR_LOAD_FILE_ERROR : HNERR_OK;
	free(s);
	return res;
}

EXPORT int BpfSaveToFile(void *h, const char *name)
{
	if (!h) return HNERR_INVALID_HANDLE;
	int size = BpfGetProgrammSize(h);
	uint8_t *buf = malloc(size);
	BpfSaveToMemory(h, buf, size);
	int res = write_file(name, buf, size) ? HNERR_OK : HNERR_SAVE_FILE_ERROR;
	free(buf);
	return res;
}

/* ---- The assembler ---- */

typedef struct { char name[MAXID + 1]; int at; } label_t;
typedef struct { int insn, cond, line, pos; char name[MAXID + 1]; } fix_t;

typedef struct {
	bpf_t *f;
	const char *s, *bol;	/* where the line is read, and its start */
	int line, code, pos;	/* the current line and its error */
	insn_t *prog;
	int *lines, n;			/* the line of each instruction */
	label_t *labels;
	int nlabels;
	fix_t *fixes;
	int nfixes, first, stop;
} asm_t;

static void *grow(void *p, int n, size_t size) { return realloc(p, (n + 1) * size); }

/* Hands an error to OnBPFAsmError; without a handler, or when it answers false, compiling stops. */
static void report(asm_t *a, int type, int code, int line, int pos)
{
	if (type && !a->first) a->first = code;
	if (!a->f->on_err || !a->f->on_err(a->f->param, type, code, line, pos)) {
		a->stop = 1;
		if (!a->first) a->first = code;
	}
}

static int fail(asm_t *a, int code, const char *at)
{
	if (!a->code) { a->code = code; a->pos = (int)(at - a->bol) + 1; }
	return 0;
}

static void blank(asm_t *a) { while (*a->s == ' ' || *a->s == '\t' || *a->s == '\r') a->s++; }
static int eol(asm_t *a) { blank(a); return !*a->s; }

/* The next character must be c */
static int expect(asm_t *a, char c)
{
	if (eol(a)) return fail(a, HNERR_BPF_UNTERM_STRING, a->s);
	if (*a->s != c) return fail(a, HNERR_BPF_ERR, a->s);
	a->s++;
	return 1;
}

static int peek(asm_t *a, char c) { return !eol(a) && *a->s == c && (a->s++, 1); }

static int ident(asm_t *a, char *out)
{
	blank(a);
	const char *b = a->s;
	if (!isalpha((unsigned char)*a->s) && *a->s != '_') return 0;
	while (isalnum((unsigned char)*a->s) || *a->s == '_' || *a->s == '.') a->s++;
	if (a->s - b > MAXID) return fail(a, HNERR_BPF_BAD_ID_LEN, b);
	memcpy(out, b, a->s - b);
	out[a->s - b] = 0;
	return 1;
}

static def_t *find_def(bpf_t *f, const char *name)
{
	for (int i = 0; i < f->ndefs; i++) if (!strcmp(f->defs[i].name, name)) return &f->defs[i];
	return NULL;
}

/* A number (decimal or 0x hex) or a named constant */
static int value(asm_t *a, uint32_t *v)
{
	char id[MAXID + 1];
	if (eol(a)) return fail(a, HNERR_BPF_UNTERM_STRING, a->s);
	const char *b = a->s;
	if (isdigit((unsigned char)*a->s)) {
		char *end;
		unsigned long long n = strtoull(a->s, &end, a->s[0] == '0' && (a->s[1] | 0x20) == 'x' ? 16 : 10);
		if (n > 0xFFFFFFFFull || isalnum((unsigned char)*end)) return fail(a, HNERR_BPF_ERR, b);
		a->s = end;
		*v = (uint32_t)n;
		return 1;
	}
	if (!ident(a, id)) return fail(a, HNERR_BPF_ERR, b);
	def_t *d = find_def(a->f, id);
	if (!d) return fail(a, HNERR_BPF_UNKNOWN_ID, b);
	*v = d->value;
	return 1;
}

/* M[k] once "M" is read */
static int mem(asm_t *a, uint32_t *k)
{
	const char *b;
	if (!expect(a, '[')) return 0;
	blank(a);
	b = a->s;
	if (!value(a, k) || !expect(a, ']')) return 0;
	return *k < MEMWORDS || fail(a, HNERR_BPF_BAD_MEM, b);
}

static void emit(asm_t *a, uint16_t code, uint32_t k, uint8_t jt, uint8_t jf)
{
	a->prog = grow(a->prog, a->n, sizeof(insn_t));
	a->lines = grow(a->lines, a->n, sizeof(int));
	a->lines[a->n] = a->line;
	a->prog[a->n++] = (insn_t){ code, jt, jf, k };
}

/* A jump target: a label ahead, or the offset itself, for k (cond 0), jt (1) or jf (2) */
static int target(asm_t *a, int cond, uint8_t *off, uint32_t *k)
{
	fix_t *x;
	if (eol(a)) return fail(a, HNERR_BPF_UNTERM_STRING, a->s);
	const char *b = a->s;
	if (isdigit((unsigned char)*a->s)) {
		uint32_t v;
		if (!value(a, &v)) return 0;
		if (cond && v > 255) return fail(a, HNERR_BPF_LONG_LABEL, b);
		if (cond) *off = v; else *k = v;
		return 1;
	}
	a->fixes = grow(a->fixes, a->nfixes, sizeof(fix_t));
	x = &a->fixes[a->nfixes];
	if (!ident(a, x->name)) return fail(a, HNERR_BPF_ERR, b);
	x->insn = a->n; x->cond = cond; x->line = a->line; x->pos = (int)(b - a->bol) + 1;
	return a->nfixes++, 1;
}

/* A name where this instruction takes none: a register (a or x) it can't use, or no register at all */
static int not_here(asm_t *a, const char *id, const char *at)
{
	return fail(a, strlen(id) == 1 && strchr("axAX", id[0]) ? HNERR_BPF_BAD_CMD_FMT : HNERR_BPF_BAD_REG, at);
}

/* The operand of an instruction taking #k or x (or a, for ret) */
static int operand(asm_t *a, char reg, uint16_t *src, uint32_t *k)
{
	char id[MAXID + 1];
	if (eol(a)) return fail(a, HNERR_BPF_UNTERM_STRING, a->s);
	const char *b = a->s;
	if (peek(a, '#')) { *src = K; return value(a, k); }
	if (!ident(a, id)) return a->code ? 0 : fail(a, HNERR_BPF_BAD_CMD_FMT, b);
	if (tolower((unsigned char)id[0]) == reg && !id[1]) { *src = reg == 'a' ? A : X; return 1; }
	return not_here(a, id, b);
}

/* 4*([k]&0xf) once "4" is read */
static int msh(asm_t *a, uint32_t *k)
{
	uint32_t mask;
	const char *b;
	if (!expect(a, '*') || !expect(a, '(') || !expect(a, '[') || !value(a, k) || !expect(a, ']') || !expect(a, '&')) return 0;
	blank(a);
	b = a->s;
	if (!value(a, &mask) || !expect(a, ')')) return 0;
	return mask == 0xF || fail(a, HNERR_BPF_BAD_CMD_FMT, b);
}

/* The operand of ld and ldx, size being 0 (none given), 'b', 'h' or 'w' */
static int load_op(asm_t *a, int cls, char size, const char *mn)
{
	char id[MAXID + 1];
	uint32_t k = 0;
	uint16_t mode;
	if (eol(a)) return fail(a, HNERR_BPF_UNTERM_STRING, a->s);
	const char *b = a->s;
	if (peek(a, '#')) {
		blank(a);
		const char *v = a->s;
		if (ident(a, id) && !strcasecmp(id, "len")) mode = LEN;
		else if (a->code || (a->s = v, !value(a, &k))) return 0;
		else mode = IMM;
	} else if (ident(a, id)) {
		if (!strcasecmp(id, "len")) mode = LEN;
		else if (!strcmp(id, "M")) { if (!mem(a, &k)) return 0; mode = MEM; }
		else return not_here(a, id, b);
	} else if (a->code) return 0;
	else if (*a->s == '4' && !isalnum((unsigned char)a->s[1])) {
		a->s++;
		if (!msh(a, &k)) return 0;
		if (cls != LDX) return fail(a, HNERR_BPF_BAD_CMD_FMT, b);
		mode = MSH;
	} else if (peek(a, '[')) {
		const char *r = (blank(a), a->s);
		mode = ABS;
		if (ident(a, id)) {
			if (peek(a, '+')) {
				if (strcasecmp(id, "x")) return fail(a, HNERR_BPF_BAD_REG, r);
				mode = IND;
			} else a->s = r;
		}
		if (a->code || !value(a, &k) || !expect(a, ']')) return 0;
		if (cls != LD) return fail(a, HNERR_BPF_BAD_CMD_FMT, b);
	} else return fail(a, HNERR_BPF_BAD_CMD_FMT, b);

	/* the size: b, h or w for packet loads, b for 4*([k]&0xf), none (or w) for the rest */
	int sz = size == 'b' ? B : size == 'h' ? H : W;
	if (mode == MSH ? size && size != 'b' : (mode != ABS && mode != IND) && sz != W)
		return fail(a, HNERR_BPF_BAD_SIZE, mn);
	emit(a, cls | (mode == MSH ? B : sz) | mode, k, 0, 0);
	return 1;
}

static const struct { const char *name; uint16_t code; char args; } ops[] = {
	/* args: l load, s store, k #k or x, a #k or a, j jump, c compare, n none, m mark */
	{ "ld", LD, 'l' }, { "ldx", LDX, 'l' }, { "st", ST, 's' }, { "stx", STX, 's' },
	{ "add", ALU|ADD, 'k' }, { "sub", ALU|SUB, 'k' }, { "mul", ALU|MUL, 'k' }, { "div", ALU|DIV, 'k' },
	{ "or", ALU|OR, 'k' }, { "and", ALU|AND, 'k' }, { "lsh", ALU|LSH, 'k' }, { "rsh", ALU|RSH, 'k' },
	{ "neg", ALU|NEG, 'n' }, { "ja", JMP|JA, 'j' }, { "jeq", JMP|JEQ, 'c' }, { "jgt", JMP|JGT, 'c' },
	{ "jge", JMP|JGE, 'c' }, { "jset", JMP|JSET, 'c' }, { "ret", RET, 'a' }, { "tax", MISC|TAX, 'n' },
	{ "txa", MISC|TXA, 'n' }, { "htonl", MISC|HTONL, 'n' }, { "htons", MISC|HTONS, 'n' }, { "mark", MARK, 'm' },
};

static int op_index(const char *name)
{
	for (size_t i = 0; i < sizeof ops / sizeof ops[0]; i++) if (!strcasecmp(ops[i].name, name)) return (int)i;
	return -1;
}

static int define(asm_t *a)
{
	char id[MAXID + 1];
	uint32_t v;
	const char *b = (blank(a), a->s);
	if (!ident(a, id)) return a->code ? 0 : eol(a) ? fail(a, HNERR_BPF_UNTERM_STRING, a->s) : fail(a, HNERR_BPF_ERR, b);
	if (!value(a, &v)) return 0;
	if (!eol(a)) return fail(a, HNERR_BPF_ERR, a->s);
	def_t *d = find_def(a->f, id);
	if (d && d->value != v) report(a, 0, HNERR_BPF_CONST_REDEFINE, a->line, (int)(b - a->bol) + 1);
	if (!d) {
		a->f->defs = grow(a->f->defs, a->f->ndefs, sizeof(def_t));
		d = &a->f->defs[a->f->ndefs++];
		strcpy(d->name, id);
	}
	d->value = v;
	return 1;
}

/* One line, its comments blanked out: a #define, or [label:] [instruction] */
static int parse_line(asm_t *a, int defines_only)
{
	char id[MAXID + 1];
	uint32_t k = 0;
	uint16_t src = K;
	uint8_t jt = 0, jf = 0;
	if (eol(a)) return 1;
	const char *b = a->s;
	if (peek(a, '#')) {
		if (!ident(a, id) || strcmp(id, "define")) return a->code ? 0 : fail(a, HNERR_BPF_ERR, b);
		return define(a);
	}
	if (defines_only) return fail(a, HNERR_BPF_ERR, b);
	if (!ident(a, id)) return a->code ? 0 : fail(a, HNERR_BPF_ERR, b);
	if (peek(a, ':')) {
		for (int i = 0; i < a->nlabels; i++)
			if (!strcmp(a->labels[i].name, id)) return fail(a, HNERR_BPF_DUP_LABEL, b);
		a->labels = grow(a->labels, a->nlabels, sizeof(label_t));
		strcpy(a->labels[a->nlabels].name, id);
		a->labels[a->nlabels++].at = a->n;
		if (eol(a)) return 1;
		b = a->s;
		if (!ident(a, id)) return a->code ? 0 : fail(a, HNERR_BPF_ERR, b);
	}
	int i = op_index(id);
	char size = 0;
	size_t len = strlen(id);
	if (i < 0 && len > 1 && strchr("bhwBHW", id[len - 1])) {
		size = tolower((unsigned char)id[len - 1]);
		id[len - 1] = 0;
		i = op_index(id);
		if (i >= 0 && ops[i].args != 'l') return fail(a, HNERR_BPF_BAD_SIZE, b);
	}
	if (i < 0) return fail(a, HNERR_BPF_UNKNOWN_ID, b);
	uint16_t code = ops[i].code;
	switch (ops[i].args) {
	case 'l':
		return load_op(a, code, size, b) && (eol(a) || fail(a, HNERR_BPF_ERR, a->s));
	case 's':
		blank(a);
		b = a->s;
		if (!ident(a, id) || strcmp(id, "M")) return a->code ? 0 : eol(a) ? fail(a, HNERR_BPF_UNTERM_STRING, a->s) : fail(a, HNERR_BPF_BAD_CMD_FMT, b);
		if (!mem(a, &k)) return 0;
		break;
	case 'k': case 'a': case 'm':
		blank(a);
		b = a->s;
		if (ops[i].args == 'm' ? !expect(a, '#') || !value(a, &k) : !operand(a, ops[i].args == 'a' ? 'a' : 'x', &src, &k)) return 0;
		if (code == (ALU|DIV) && src == K && !k) return fail(a, HNERR_BPF_DEVIDE_BY_ZERO, b);
		break;
	case 'j':
		if (!target(a, 0, NULL, &k)) return 0;
		break;
	case 'c':
		if (!operand(a, 'x', &src, &k) || !expect(a, ',') || !target(a, 1, &jt, NULL)) return 0;
		if (peek(a, ',') && !target(a, 2, &jf, NULL)) return 0;
		break;
	}
	if (!eol(a)) return fail(a, HNERR_BPF_ERR, a->s);
	emit(a, code | src, k, jt, jf);
	return 1;
}

/* Compiles text (asm, or only #define lines) into the filter; the program changes only on success. */
static int assemble(bpf_t *f, const char *text, int defines_only)
{
	asm_t a = { .f = f };
	char buf[MAXLINE + 1];
	int comment = 0, cline = 0, cpos = 0;
	for (const char *p = text; *p && !a.stop; ) {
		const char *e = strchr(p, '\n');
		size_t len = e ? (size_t)(e - p) : strlen(p);
		a.line++;
		a.code = 0;
		if (len > MAXLINE) {
			a.code = HNERR_BPF_STR_TOO_LONG; a.pos = MAXLINE + 1;
		} else {
			/* comments: ; and // to the end of the line, and C comments that may span lines */
			memcpy(buf, p, len);
			buf[len] = 0;
			for (size_t i = 0; i < len; i++) {
				if (comment) {
					if (buf[i] == '*' && buf[i + 1] == '/') { comment = 0; buf[i + 1] = ' '; }
					buf[i] = ' ';
				} else if (buf[i] == ';' || (buf[i] == '/' && buf[i + 1] == '/')) {
					buf[i] = 0;
					break;
				} else if (buf[i] == '/' && buf[i + 1] == '*') {
					comment = 1; cline = a.line; cpos = (int)i + 1;
					buf[i] = buf[i + 1] = ' ';
					i++;
				} else if (!isalnum((unsigned char)buf[i]) && !strchr(" \t\r_.#[]()+*&,:", buf[i])) {
					a.code = HNERR_BPF_BAD_SYMBOL; a.pos = (int)i + 1;
					break;
				}
			}
			a.s = a.bol = buf;
			if (!a.code) parse_line(&a, defines_only);
		}
		if (a.code) {
			while (a.nfixes && a.fixes[a.nfixes - 1].insn == a.n) a.nfixes--;	/* the failed line's */
			report(&a, 1, a.code, a.line, a.pos);
		}
		p += len + (e != NULL);
	}
	if (comment && !a.stop) report(&a, 1, HNERR_BPF_UNTERM_COMMENT, cline, cpos);
	for (int i = 0; i < a.nfixes && !a.stop; i++) {
		fix_t *x = &a.fixes[i];
		int j = 0, code = 0;
		while (j < a.nlabels && strcmp(a.labels[j].name, x->name)) j++;
		int off = j < a.nlabels ? a.labels[j].at - x->insn - 1 : 0;
		if (j == a.nlabels) code = HNERR_BPF_UNK_LABEL;
		else if (off < 0) code = HNERR_BPF_BACK_LABEL;
		else if (x->cond && off > 255) code = HNERR_BPF_LONG_LABEL;
		else if (x->cond == 1) a.prog[x->insn].jt = off;
		else if (x->cond == 2) a.prog[x->insn].jf = off;
		else a.prog[x->insn].k = off;
		if (code) report(&a, 1, code, x->line, x->pos);
	}
	if (!defines_only && !a.first && !a.stop && check(f, a.prog, a.n))
		report(&a, 1, HNERR_BPF_COMPILE_ERR, a.n ? a.lines[f->err] : a.line, 1);
	if (!defines_only && !a.first) { set_prog(f, a.prog, a.n); a.prog = NULL; }
	free(a.prog); free(a.lines); free(a.labels); free(a.fixes);
	return a.first;
}

static int assemble_file(bpf_t *f, const char *name, int defines_only)
{
	long len;
	char *s = read_file(name, &len);
	if (!s) {
		asm_t a = { .f = f };
		report(&a, 1, HNERR_BPF_CANT_OPEN_FILE, 0, 0);
		return HNERR_BPF_CANT_OPEN_FILE;
	}
	int res = assemble(f, s, defines_only);
	free(s);
	return res;
}

#define ASM_ENTRY(fn, defines_only) \
	EXPORT int fn##FromStr(void *h, const char *s) { return !h ? HNERR_INVALID_HANDLE : s ? assemble(h, s, defines_only) : HNERR_ADDR_ERR; } \
	EXPORT int fn##FromFile(void *h, const char *name) { return h ? assemble_file(h, name, defines_only) : HNERR_INVALID_HANDLE; } \
	EXPORT int fn##FromFileW(void *h, const uint16_t *name) \
	{ \
		if (!h) return HNERR_INVALID_HANDLE; \
		char *u = utf8_of(name); \
		int res = assemble_file(h, u, defines_only); \
		free(u); \
		return res; \
	}
ASM_ENTRY(BpfCompileBPFAsm, 0)
ASM_ENTRY(BpfCompileBPFDefines, 1)

/* The program as text that compiles back to it: labels L<n> or plain offsets. */
static int disassemble(bpf_t *f, int labels, char **out)
{
	static const char *sizes[] = { "", "h", "b" }, *alu[] = { "add", "sub", "mul", "div", "or", "and", "lsh", "rsh", "neg" },
		*jmp[] = { "ja", "jeq", "jgt", "jge", "jset" };
	int res = check(f, f->prog, f->n);
	if (res) return res;
	char *target = calloc(f->n + 1, 1), *s = malloc(f->n * 64 + 1), *p = s;
	for (int i = 0; i < f->n && labels; i++) {
		const insn_t *x = &f->prog[i];
		if ((x->code & 7) != JMP || x->code == MARK) continue;
		if (x->code == (JMP|JA)) target[i + 1 + x->k] = 1;
		else target[i + 1 + x->jt] = target[i + 1 + x->jf] = 1;
	}
	for (int i = 0; i < f->n; i++) {
		const insn_t *x = &f->prog[i];
		uint16_t c = x->code;
		const char *sz = sizes[(c & 0x18) >> 3], *src = c & X ? "x" : NULL;
		char k[16], jt[16], jf[16];
		snprintf(k, sizeof k, "#0x%x", x->k);
		snprintf(jt, sizeof jt, labels ? "L%d" : "%d", labels ? i + 1 + x->jt : x->jt);
		snprintf(jf, sizeof jf, labels ? "L%d" : "%d", labels ? i + 1 + x->jf : x->jf);
		if (target[i]) p += sprintf(p, "L%d:", i);
		*p++ = '\t';
		if (c == MARK) p += sprintf(p, "mark %s", k);
		else switch (c & 7) {
		case LD:
			if ((c & 0xE0) == ABS) p += sprintf(p, "ld%s [%u]", sz, x->k);
			else if ((c & 0xE0) == IND) p += sprintf(p, "ld%s [x+%u]", sz, x->k);
			else if ((c & 0xE0) == MEM) p += sprintf(p, "ld M[%u]", x->k);
			else p += sprintf(p, "ld %s", (c & 0xE0) == LEN ? "len" : k);
			break;
		case LDX:
			if ((c & 0xE0) == MSH) p += sprintf(p, "ldxb 4*([%u]&0xf)", x->k);
			else if ((c & 0xE0) == MEM) p += sprintf(p, "ldx M[%u]", x->k);
			else p += sprintf(p, "ldx %s", (c & 0xE0) == LEN ? "len" : k);
			break;
		case ST: case STX: p += sprintf(p, "%s M[%u]", (c & 7) == ST ? "st" : "stx", x->k); break;
		case ALU: p += sprintf(p, (c & 0xF0) == NEG ? "%s" : "%s %s", alu[(c & 0xF0) >> 4], src ? src : k); break;
		case JMP:
			if (c == (JMP|JA)) p += sprintf(p, labels ? "ja L%u" : "ja %u", labels ? i + 1 + x->k : x->k);
			else p += sprintf(p, "%s %s, %s, %s", jmp[(c & 0xF0) >> 4], src ? src : k, jt, jf);
			break;
		case RET: p += sprintf(p, "ret %s", c & A ? "a" : k); break;
		default: p += sprintf(p, "%s", c == (MISC|TAX) ? "tax" : c == (MISC|TXA) ? "txa" : c == (MISC|HTONL) ? "htonl" : "htons");
		}
		*p++ = '\n';
	}
	*p = 0;
	free(target);
	*out = s;
	return HNERR_OK;
}

/* Without a buffer, *size gets the text's length; with one, *size must hold the text and its end. */
EXPORT int BpfDecompileBPFAsmToStr(void *h, char *buf, int *size, int labels)
{
	char *s;
	if (!h) return HNERR_INVALID_HANDLE;
	if (!size) return HNERR_ADDR_ERR;
	int res = disassemble(h, labels, &s);
	if (res) { *size = 0; return res; }
	int len = (int)strlen(s);
	if (buf && *size <= len) res = HNERR_BUFFER_TOO_SMALL;
	else if (buf) memcpy(buf, s, len + 1);
	*size = len;
	free(s);
	return res;
}

EXPORT int BpfDecompileBPFAsmToFile(void *h, const char *name, int labels)
{
	char *s;
	if (!h) return HNERR_INVALID_HANDLE;
	int res = disassemble(h, labels, &s);
	if (res) return res;
	if (!write_file(name, s, strlen(s))) res = HNERR_SAVE_FILE_ERROR;
	free(s);
	return res;
}

/* The W entry points: the file name in UTF-16 */
EXPORT int BpfLoadFromFileW(void *h, const uint16_t *name)
{
	char *u = utf8_of(name);
	int res = BpfLoadFromFile(h, u);
	free(u);
	return res;
}

EXPORT int BpfSaveToFileW(void *h, const uint16_t *name)
{
	char *u = utf8_of(name);
	int res = BpfSaveToFile(h, u);
	free(u);
	return res;
}

EXPORT int BpfDecompileBPFAsmToFileW(void *h, const uint16_t *name, int labels)
{
	char *u = utf8_of(name);
	int res = BpfDecompileBPFAsmToFile(h, u, labels);
	free(u);
	return res;
}
