// Stands in for the maker's own pdfium build "pdfiumex": its low-level object layer (FPDF_Is*,
// FPDF_Get*, FPDF_NewIndirect*, FPDFDict_*, FPDFArray_*, FPDFStream_GetDict, FPDF_GetCatalog/Info/
// EncryptDict, FPDF_SetMetaText, FPDFAction_GetJavaScript/GetSubAction*, FPDFBookmark_GetDestName,
// FPDFSignatureObj_GetCert, FPDFPage_GetUnresolvedResource*), done on the qpdf copy of the document.
#include "pdfiumex.h"
#include <qpdf/QPDFPageObjectHelper.hh>

using H = void*;
#define OBJ(h, fail) LOCK; Obj* p = obj_of(h); if (!p) return fail; QPDFObjectHandle o = p->o
#define DOC(fail) LOCK; Doc* d = doc_of(document); if (!d) return fail

static int type_of(Obj* p, QPDFObjectHandle o) {
  if (p && p->ref) return 9;
  switch (o.getTypeCode()) {
  case ::ot_boolean: return 1;
  case ::ot_integer: case ::ot_real: return 2;
  case ::ot_string: return 3;
  case ::ot_name: return 4;
  case ::ot_array: return 5;
  case ::ot_dictionary: return 6;
  case ::ot_stream: return 7;
  case ::ot_null: return 8;
  default: return 0;
  }
}

static int integer(QPDFObjectHandle o) {
  return o.isInteger() ? o.getIntValueAsInt() : o.isReal() ? (int)o.getNumericValue() : o.isBool() ? o.getBoolValue() : 0;
}
static float number(QPDFObjectHandle o) { return o.isNumber() ? (float)o.getNumericValue() : 0.f; }
static std::string bytes(const std::string& s) { return s + '\0'; }
static std::string name(QPDFObjectHandle o) { return o.isName() ? o.getName().substr(1) : ""; }
static QPDFObjectHandle real(float v) { return QPDFObjectHandle::newReal(v, 6); }
static std::string key(const char* k) { return std::string("/") + (k ? k : ""); }

// Reads and edits go through the target of a reference handle as well.
EXPORT H FPDF_GetDirect(H h) { OBJ(h, nullptr); return p->ref ? handle_of(p->d, o) : h; }
EXPORT int FPDF_GetObjNum(H h) { OBJ(h, 0); return o.getObjectID(); }
EXPORT int FPDF_GetGenNum(H h) { OBJ(h, 0); return o.getGeneration(); }
EXPORT int FPDF_GetType(H h) { OBJ(h, 0); return type_of(p, o); }
EXPORT FPDF_BOOL FPDF_IsReference(H h) { OBJ(h, false); return p->ref; }
EXPORT FPDF_BOOL FPDF_IsBoolean(H h) { OBJ(h, false); return type_of(p, o) == 1; }
EXPORT FPDF_BOOL FPDF_IsNumber(H h) { OBJ(h, false); return type_of(p, o) == 2; }
EXPORT FPDF_BOOL FPDF_IsString(H h) { OBJ(h, false); return type_of(p, o) == 3; }
EXPORT FPDF_BOOL FPDF_IsName(H h) { OBJ(h, false); return type_of(p, o) == 4; }
EXPORT FPDF_BOOL FPDF_IsArray(H h) { OBJ(h, false); return type_of(p, o) == 5; }
EXPORT FPDF_BOOL FPDF_IsDictionary(H h) { OBJ(h, false); return type_of(p, o) == 6; }
EXPORT FPDF_BOOL FPDF_IsStream(H h) { OBJ(h, false); return type_of(p, o) == 7; }
EXPORT FPDF_BOOL FPDF_IsNull(H h) { OBJ(h, false); return type_of(p, o) == 8; }
EXPORT int FPDF_GetInteger(H h) { OBJ(h, 0); return integer(o); }
EXPORT float FPDF_GetNumber(H h) { OBJ(h, 0.f); return number(o); }
EXPORT unsigned long FPDF_GetText(H h, void* buffer, unsigned long length) { OBJ(h, 0); return put(utf16le(text_of(o)), buffer, length); }
EXPORT unsigned long FPDF_GetRawText(H h, void* buffer, unsigned long length) { OBJ(h, 0); return put(bytes(raw_text(o)), buffer, length); }
EXPORT H FPDFStream_GetDict(H h) { OBJ(h, nullptr); return o.isStream() ? handle_of(p->d, o.getDict(), false, o.getObjGen()) : nullptr; }

EXPORT H FPDF_GetCatalog(FPDF_DOCUMENT document) { DOC(nullptr); return handle_of(d, d->q->getRoot()); }
EXPORT H FPDF_GetInfo(FPDF_DOCUMENT document) {
  DOC(nullptr);
  auto info = d->q->getTrailer().getKey("/Info");
  return info.isDictionary() ? handle_of(d, info) : nullptr;
}
EXPORT H FPDF_GetEncryptDict(FPDF_DOCUMENT document) {
  DOC(nullptr);
  auto encrypt = d->q->getTrailer().getKey("/Encrypt");
  return encrypt.isDictionary() ? handle_of(d, encrypt) : nullptr;
}
EXPORT unsigned long FPDF_GetSecurityHandlerError(FPDF_DOCUMENT document) { DOC(FPDF_ERR_SUCCESS); return d->error; }
EXPORT FPDF_BOOL FPDF_IsOwnerUnlocked(FPDF_DOCUMENT document) { DOC(false); return !d->q->isEncrypted() || d->q->ownerPasswordMatched(); }
EXPORT int FPDF_GetLastObjNum(FPDF_DOCUMENT document) { DOC(0); return (int)d->q->getObjectCount(); }
EXPORT H FPDF_GetIndirectObject(FPDF_DOCUMENT document, int number) {
  DOC(nullptr);
  try {
    auto at = d->generations.find(number);
    auto o = d->q->getObject(number, at != d->generations.end() ? at->second : 0);
    return o.isNull() ? nullptr : handle_of(d, o);
  } catch (std::exception&) { return nullptr; }
}

static H fresh(Doc* d, QPDFObjectHandle o) { return handle_of(d, d->q->makeIndirectObject(o)); }
EXPORT H FPDF_NewIndirectArray(FPDF_DOCUMENT document) { DOC(nullptr); return fresh(d, QPDFObjectHandle::newArray()); }
EXPORT H FPDF_NewIndirectDictionary(FPDF_DOCUMENT document) { DOC(nullptr); return fresh(d, QPDFObjectHandle::newDictionary()); }
EXPORT H FPDF_NewIndirectBoolean(FPDF_DOCUMENT document, FPDF_BOOL v) { DOC(nullptr); return fresh(d, QPDFObjectHandle::newBool(v)); }
EXPORT H FPDF_NewIndirectFloat(FPDF_DOCUMENT document, float v) { DOC(nullptr); return fresh(d, real(v)); }
EXPORT H FPDF_NewIndirectInteger(FPDF_DOCUMENT document, int v) { DOC(nullptr); return fresh(d, QPDFObjectHandle::newInteger(v)); }
EXPORT H FPDF_NewIndirectName(FPDF_DOCUMENT document, const char* v) { DOC(nullptr); return fresh(d, QPDFObjectHandle::newName(key(v))); }
EXPORT H FPDF_NewIndirectNull(FPDF_DOCUMENT document) { DOC(nullptr); return fresh(d, QPDFObjectHandle::newNull()); }
EXPORT H FPDF_NewIndirectString(FPDF_DOCUMENT document, FPDF_WIDESTRING v) { DOC(nullptr); return fresh(d, QPDFObjectHandle::newUnicodeString(from_wide(v))); }
EXPORT H FPDF_NewIndirectStream(FPDF_DOCUMENT document) { DOC(nullptr); return handle_of(d, d->q->newStream()); }

// A null text removes the item; the Info dictionary is made when the document has none.
EXPORT FPDF_BOOL FPDF_SetMetaText(FPDF_DOCUMENT document, const char* tag, FPDF_WIDESTRING text) {
  DOC(false);
  auto trailer = d->q->getTrailer();
  auto info = trailer.getKey("/Info");
  if (!info.isDictionary()) {
    if (!text) return true;
    info = d->q->makeIndirectObject(QPDFObjectHandle::newDictionary());
    trailer.replaceKey("/Info", info);
    d->trailerDirty = true;
  }
  if (text) info.replaceKey(key(tag), QPDFObjectHandle::newUnicodeString(from_wide(text)));
  else info.removeKey(key(tag));
  if (info.isIndirect()) d->dirty.insert(info.getObjGen());
  else d->trailerDirty = true;
  return true;
}

// Dictionaries
#define DICT(fail) OBJ(dict, fail); if (!o.isDictionary()) return fail; auto v = o.getKey(key(k))
EXPORT size_t FPDFDict_GetSize(H h) { OBJ(h, 0); return o.isDictionary() ? o.getKeys().size() : 0; }
EXPORT unsigned long FPDFDict_GetKeyAt(H h, size_t index, void* buffer, unsigned long length) {
  OBJ(h, 0);
  if (!o.isDictionary()) return 0;
  auto keys = o.getKeys();
  if (index >= keys.size()) return 0;
  return put(bytes(std::next(keys.begin(), index)->substr(1)), buffer, length);
}
EXPORT H FPDFDict_GetValue(H dict, const char* k) { DICT(nullptr); return o.hasKey(key(k)) ? child_of(p, v, false) : nullptr; }
EXPORT int FPDFDict_GetValueType(H dict, const char* k) { DICT(0); return !o.hasKey(key(k)) ? 0 : v.isIndirect() ? 9 : type_of(nullptr, v); }
EXPORT H FPDFDict_GetDictValue(H dict, const char* k) { DICT(nullptr); return v.isDictionary() ? child_of(p, v, true) : nullptr; }
EXPORT H FPDFDict_GetArrayValue(H dict, const char* k) { DICT(nullptr); return v.isArray() ? child_of(p, v, true) : nullptr; }
EXPORT H FPDFDict_GetStreamValue(H dict, const char* k) { DICT(nullptr); return v.isStream() ? child_of(p, v, true) : nullptr; }
EXPORT unsigned long FPDFDict_GetStringValue(H dict, const char* k, void* buffer, unsigned long length) { DICT(0); return put(utf16le(text_of(v)), buffer, length); }
EXPORT unsigned long FPDFDict_GetByteStringValue(H dict, const char* k, void* buffer, unsigned long length) { DICT(0); return put(bytes(raw_text(v)), buffer, length); }
EXPORT unsigned long FPDFDict_GetNameValue(H dict, const char* k, void* buffer, unsigned long length) { DICT(0); return put(bytes(name(v)), buffer, length); }
EXPORT FPDF_BOOL FPDFDict_GetBooleanValue(H dict, const char* k) { DICT(false); return v.isBool() && v.getBoolValue(); }
EXPORT int FPDFDict_GetIntegerValue(H dict, const char* k) { DICT(0); return integer(v); }
EXPORT float FPDFDict_GetFloatValue(H dict, const char* k) { DICT(0.f); return number(v); }

static FPDF_BOOL set(Obj* p, const char* k, QPDFObjectHandle v) {
  if (!p || !p->o.isDictionary() || !k) return false;
  p->o.replaceKey(key(k), v);
  touch(p);
  return true;
}
static H made(Obj* p, const char* k, QPDFObjectHandle v) { return set(p, k, v) ? child_of(p, p->o.getKey(key(k)), false) : nullptr; }
#define SETTER(fail) LOCK; Obj* p = obj_of(dict); if (!p) return fail
EXPORT FPDF_BOOL FPDFDict_DeleteValue(H dict, const char* k) { DICT(false); if (!o.hasKey(key(k))) return false; o.removeKey(key(k)); touch(p); return true; }
EXPORT H FPDFDict_SetArrayValue(H dict, const char* k) { SETTER(nullptr); return made(p, k, QPDFObjectHandle::newArray()); }
EXPORT H FPDFDict_SetDictValue(H dict, const char* k) { SETTER(nullptr); return made(p, k, QPDFObjectHandle::newDictionary()); }
EXPORT FPDF_BOOL FPDFDict_SetBooleanValue(H dict, const char* k, FPDF_BOOL v) { SETTER(false); return set(p, k, QPDFObjectHandle::newBool(v)); }
EXPORT FPDF_BOOL FPDFDict_SetFloatValue(H dict, const char* k, float v) { SETTER(false); return set(p, k, real(v)); }
EXPORT FPDF_BOOL FPDFDict_SetIntegerValue(H dict, const char* k, int v) { SETTER(false); return set(p, k, QPDFObjectHandle::newInteger(v)); }
EXPORT FPDF_BOOL FPDFDict_SetNameValue(H dict, const char* k, const char* v) { SETTER(false); return set(p, k, QPDFObjectHandle::newName(key(v))); }
EXPORT FPDF_BOOL FPDFDict_SetNullValue(H dict, const char* k) { SETTER(false); return set(p, k, QPDFObjectHandle::newNull()); }
EXPORT FPDF_BOOL FPDFDict_SetStringValue(H dict, const char* k, FPDF_WIDESTRING v) { SETTER(false); return set(p, k, QPDFObjectHandle::newUnicodeString(from_wide(v))); }
EXPORT FPDF_BOOL FPDFDict_SetIndirectValue(H dict, const char* k, FPDF_DOCUMENT document, H value) {
  SETTER(false);
  Obj* v = obj_of(value);
  return v && v->d == p->d && v->o.isIndirect() && set(p, k, v->o);
}

// Arrays
#define ARR(fail) OBJ(arr, fail); if (!o.isArray()) return fail
#define AT(fail) ARR(fail); if (index >= (size_t)o.getArrayNItems()) return fail; auto v = o.getArrayItem((int)index)
EXPORT size_t FPDFArray_GetSize(H arr) { ARR(0); return o.getArrayNItems(); }
EXPORT H FPDFArray_GetValueAt(H arr, size_t index) { AT(nullptr); return child_of(p, v, false); }
EXPORT int FPDFArray_GetValueTypeAt(H arr, size_t index) { AT(0); return v.isIndirect() ? 9 : type_of(nullptr, v); }
EXPORT H FPDFArray_GetArrayAt(H arr, size_t index) { AT(nullptr); return v.isArray() ? child_of(p, v, true) : nullptr; }
EXPORT H FPDFArray_GetDictAt(H arr, size_t index) { AT(nullptr); return v.isDictionary() ? child_of(p, v, true) : nullptr; }
EXPORT H FPDFArray_GetStreamAt(H arr, size_t index) { AT(nullptr); return v.isStream() ? child_of(p, v, true) : nullptr; }
EXPORT unsigned long FPDFArray_GetStringAt(H arr, size_t index, void* buffer, unsigned long length) { AT(0); return put(utf16le(text_of(v)), buffer, length); }
EXPORT unsigned long FPDFArray_GetByteStringAt(H arr, size_t index, void* buffer, unsigned long length) { AT(0); return put(bytes(raw_text(v)), buffer, length); }
EXPORT FPDF_BOOL FPDFArray_GetBooleanAt(H arr, size_t index) { AT(false); return v.isBool() && v.getBoolValue(); }
EXPORT float FPDFArray_GetFloatAt(H arr, size_t index) { AT(0.f); return number(v); }
EXPORT int FPDFArray_GetIntegerAt(H arr, size_t index) { AT(0); return integer(v); }

static FPDF_BOOL place(Obj* p, size_t index, QPDFObjectHandle v, bool insert) {
  if (!p || !p->o.isArray() || index > (size_t)p->o.getArrayNItems() || (!insert && index == (size_t)p->o.getArrayNItems())) return false;
  if (!insert) p->o.setArrayItem((int)index, v);
  else if (index == (size_t)p->o.getArrayNItems()) p->o.appendItem(v);
  else p->o.insertItem((int)index, v);
  touch(p);
  return true;
}
static H placed(Obj* p, size_t index, QPDFObjectHandle v, bool insert) { return place(p, index, v, insert) ? child_of(p, p->o.getArrayItem((int)index), false) : nullptr; }
#define PLACE(Name, insert, ...) EXPORT FPDF_BOOL FPDFArray_##Name(H arr, size_t index __VA_OPT__(,) __VA_ARGS__)
#define ARG LOCK; Obj* p = obj_of(arr)
PLACE(InsertBooleanAt, true, FPDF_BOOL v) { ARG; return place(p, index, QPDFObjectHandle::newBool(v), true); }
PLACE(SetBooleanAt, false, FPDF_BOOL v) { ARG; return place(p, index, QPDFObjectHandle::newBool(v), false); }
// The byte-string setters make names: PdfArray.InsertName and SetName go through them.
PLACE(InsertByteStringAt, true, const char* v) { ARG; return place(p, index, QPDFObjectHandle::newName(key(v)), true); }
PLACE(SetByteStringAt, false, const char* v) { ARG; return place(p, index, QPDFObjectHandle::newName(key(v)), false); }
PLACE(InsertFloatAt, true, float v) { ARG; return place(p, index, real(v), true); }
PLACE(SetFloatAt, false, float v) { ARG; return place(p, index, real(v), false); }
PLACE(InsertIntegerAt, true, int v) { ARG; return place(p, index, QPDFObjectHandle::newInteger(v), true); }
PLACE(SetIntegerAt, false, int v) { ARG; return place(p, index, QPDFObjectHandle::newInteger(v), false); }
PLACE(InsertNullAt, true) { ARG; return place(p, index, QPDFObjectHandle::newNull(), true); }
PLACE(SetNullAt, false) { ARG; return place(p, index, QPDFObjectHandle::newNull(), false); }
PLACE(InsertStringAt, true, FPDF_WIDESTRING v) { ARG; return place(p, index, QPDFObjectHandle::newUnicodeString(from_wide(v)), true); }
PLACE(SetStringAt, false, FPDF_WIDESTRING v) { ARG; return place(p, index, QPDFObjectHandle::newUnicodeString(from_wide(v)), false); }
PLACE(InsertIndirectAt, true, FPDF_DOCUMENT document, H value) {
  ARG; Obj* v = obj_of(value);
  return p && v && v->d == p->d && v->o.isIndirect() && place(p, index, v->o, true);
}
PLACE(SetIndirectAt, false, FPDF_DOCUMENT document, H value) {
  ARG; Obj* v = obj_of(value);
  return p && v && v->d == p->d && v->o.isIndirect() && place(p, index, v->o, false);
}
EXPORT H FPDFArray_InsertArrayAt(H arr, size_t index) { ARG; return placed(p, index, QPDFObjectHandle::newArray(), true); }
EXPORT H FPDFArray_InsertDictAt(H arr, size_t index) { ARG; return placed(p, index, QPDFObjectHandle::newDictionary(), true); }
EXPORT H FPDFArray_SetArrayAt(H arr, size_t index) { ARG; return placed(p, index, QPDFObjectHandle::newArray(), false); }
EXPORT H FPDFArray_SetDictAt(H arr, size_t index) { ARG; return placed(p, index, QPDFObjectHandle::newDictionary(), false); }
EXPORT FPDF_BOOL FPDFArray_DeleteAt(H arr, size_t index) { ARR(false); if (index >= (size_t)o.getArrayNItems()) return false; o.eraseItem((int)index); touch(p); return true; }
EXPORT FPDF_BOOL FPDFArray_Clear(H arr) { ARR(false); o.setArrayFromVector({}); touch(p); return true; }

// Actions: the JavaScript of a JavaScript action, and the actions chained under /Next.
EXPORT unsigned long FPDFAction_GetJavaScript(H action, void* buffer, unsigned long length) {
  OBJ(action, 0);
  auto js = get(o, "/JS");
  return js.isString() || js.isStream() ? put(utf16le(text_of(js)), buffer, length) : 0;
}
EXPORT int FPDFAction_GetSubActionCount(H action) {
  OBJ(action, 0);
  auto next = get(o, "/Next");
  return next.isDictionary() ? 1 : next.isArray() ? next.getArrayNItems() : 0;
}
EXPORT H FPDFAction_GetSubAction(H action, int index) {
  OBJ(action, nullptr);
  auto next = get(o, "/Next");
  if (next.isArray()) next = index >= 0 && index < next.getArrayNItems() ? next.getArrayItem(index) : QPDFObjectHandle();
  else if (index != 0) return nullptr;
  return next.isInitialized() && next.isDictionary() ? child_of(p, next, true) : nullptr;
}

// The name of a named destination behind a bookmark (its /Dest, else its GoTo action's /D).
EXPORT unsigned long FPDFBookmark_GetDestName(FPDF_DOCUMENT document, H bookmark, void* buffer, unsigned long length) {
  OBJ(bookmark, 0);
  auto dest = get(o, "/Dest");
  if (!dest.isName() && !dest.isString()) dest = get(get(o, "/A"), "/D");
  return dest.isName() || dest.isString() ? put(bytes(raw_text(dest)), buffer, length) : 0;
}

// The certificate of an x509 signature (/Cert: a string, or the first of an array of them).
EXPORT unsigned long FPDFSignatureObj_GetCert(H signature, void* buffer, unsigned long length) {
  OBJ(signature, 0);
  auto cert = get(o, "/Cert");
  if (cert.isArray() && cert.getArrayNItems() > 0) cert = cert.getArrayItem(0);
  return cert.isString() ? put(cert.getStringValue(), buffer, length) : 0;
}

// Stock font and page objects carry no link back to their dictionary or resource name.
EXPORT H FPDFFont_GetDict(FPDF_FONT font) { return nullptr; }
EXPORT unsigned long FPDFPageObj_GetResourceName(FPDF_PAGEOBJECT page_object, void* buffer, unsigned long length) { return 0; }

// Names that the page's content uses but that its resources (of the given type) do not hold.
struct Unresolved : QPDFObjectHandle::ParserCallbacks {
  std::string type;
  QPDFObjectHandle resources;
  std::vector<QPDFObjectHandle> operands;
  std::vector<std::string> names;
  void handleObject(QPDFObjectHandle o) override {
    if (!o.isOperator()) { operands.push_back(o); return; }
    static const std::map<std::string, std::pair<std::string, int>> uses{
      {"Tf", {"/Font", 2}}, {"Do", {"/XObject", 1}}, {"gs", {"/ExtGState", 1}}, {"sh", {"/Shading", 1}}, {"cs", {"/ColorSpace", 1}},
      {"CS", {"/ColorSpace", 1}}, {"scn", {"/Pattern", 1}}, {"SCN", {"/Pattern", 1}}, {"BDC", {"/Properties", 1}}, {"DP", {"/Properties", 1}}};
    auto use = uses.find(o.getOperatorValue());
    if (use != uses.end() && use->second.first == type && operands.size() >= (size_t)use->second.second) {
      auto n = operands[operands.size() - use->second.second];
      static const std::set<std::string> device{"/DeviceGray", "/DeviceRGB", "/DeviceCMYK", "/Pattern"};
      if (n.isName() && !device.count(n.getName()) && (!get(resources, type).isDictionary() || !get(resources, type).hasKey(n.getName()))
          && std::find(names.begin(), names.end(), n.getName()) == names.end())
        names.push_back(n.getName());
    }
    operands.clear();
  }
  void handleEOF() override {}
};

static std::vector<std::string> unresolved(FPDF_PAGE page, const char* type) {
  QPDFObjectHandle dict;
  if (!type || !page_doc(page, &dict)) return {};
  Unresolved u;
  u.type = key(type);
  try {
    QPDFPageObjectHelper helper(dict);
    u.resources = helper.getAttribute("/Resources", false);
    if (!u.resources.isDictionary()) u.resources = QPDFObjectHandle::newDictionary();
    helper.parseContents(&u);
  } catch (std::exception&) {}
  return u.names;
}

EXPORT int FPDFPage_GetUnresolvedResourceCount(FPDF_PAGE page, const char* type) { LOCK; return (int)unresolved(page, type).size(); }
EXPORT unsigned long FPDFPage_GetUnresolvedResource(FPDF_PAGE page, const char* type, int index, void* buffer, unsigned long length) {
  LOCK;
  auto names = unresolved(page, type);
  return index >= 0 && index < (int)names.size() ? put(bytes(names[index].substr(1)), buffer, length) : 0;
}
