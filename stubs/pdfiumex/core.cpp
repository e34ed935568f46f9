// Stands in for the maker's own pdfium build "pdfiumex": the document plumbing. Wraps the stock
// loaders (errno carries pdfium's error code when a load fails), opens the same file or memory in
// qpdf, keeps the stock document <-> qpdf mapping and the object handles, and writes qpdf's edits
// into what the stock save writes (FPDF_SaveAsCopy / FPDF_SaveWithVersion).
#include "pdfiumex.h"
#include <fpdf_edit.h>
#include <qpdf/QPDFNameTreeObjectHelper.hh>
#include <qpdf/QPDFWriter.hh>
#include <cerrno>
#include <cstring>
#include <dlfcn.h>
#include <functional>

std::recursive_mutex mu;
static std::map<const void*, Doc*> docs;
static std::set<const void*> live;
static std::map<const void*, std::pair<Doc*, void*>> aliases;  // stock object -> handle
static std::map<const void*, std::pair<Doc*, int>> pages;      // FPDF_PAGE -> page index
static std::map<const void*, std::tuple<Doc*, int, int>> annots;  // FPDF_ANNOTATION -> page, index
static std::map<const void*, FPDF_FILEACCESS*> avails;

void* stock_sym(const char* name) {
  static void* lib = dlopen("libpdfium.so", RTLD_NOW | RTLD_NOLOAD);
  return dlsym(lib, name);
}

Doc* doc_of(FPDF_DOCUMENT document) {
  auto it = docs.find(document);
  return it != docs.end() && it->second->q ? it->second : nullptr;
}

Obj* obj_of(const void* h) {
  if (!h) return nullptr;
  if (live.count(h)) return (Obj*)h;
  auto a = aliases.find(h);
  return a != aliases.end() ? (Obj*)a->second.second : nullptr;
}

void* handle_of(Doc* d, QPDFObjectHandle o, bool ref, QPDFObjGen root) {
  if (!d || !o.isInitialized()) return nullptr;
  auto key = o.isIndirect() ? std::make_tuple((const void*)nullptr, o.getObjectID(), o.getGeneration(), ref)
                            : std::make_tuple((const void*)o.getObjectPtr(), 0, 0, false);
  Obj*& h = d->handles[key];
  if (!h) {
    h = new Obj{d, o, ref && o.isIndirect(), o.isIndirect() ? o.getObjGen() : root};
    live.insert(h);
  }
  return h;
}

void* child_of(Obj* p, QPDFObjectHandle c, bool resolve) {
  if (c.isIndirect()) return handle_of(p->d, c, !resolve);
  return handle_of(p->d, c, false, p->root);
}

void touch(Obj* o) {
  if (o->root.getObj() > 0) o->d->dirty.insert(o->root);
  else o->d->trailerDirty = true;
}

void alias(const void* stock, void* handle) {
  if (stock && handle) aliases[stock] = {((Obj*)handle)->d, handle};
}

Doc* page_doc(FPDF_PAGE page, QPDFObjectHandle* dict) {
  auto it = pages.find(page);
  if (it == pages.end() || !it->second.first->q) return nullptr;
  Doc* d = it->second.first;
  try {
    if (d->pages.empty()) d->pages = d->q->getAllPages();
  } catch (std::exception&) { return nullptr; }
  if (it->second.second >= (int)d->pages.size()) return nullptr;
  *dict = d->pages[it->second.second];
  return d;
}

static void release(Doc* d) {
  for (auto& [key, h] : d->handles) { live.erase(h); delete h; }
  d->handles.clear();
  for (auto it = aliases.begin(); it != aliases.end();) it = it->second.first == d ? aliases.erase(it) : std::next(it);
}

EXPORT void FPDF_ReleaseObjects(FPDF_DOCUMENT document) {
  LOCK;
  auto it = docs.find(document);
  if (it != docs.end()) release(it->second);
}

// Registers a document that stock pdfium opened, or sets errno to pdfium's error when it did not.
// A file whose password pdfium refused opens locked, as in the maker's build: an empty stock document
// stands for it, qpdf reads its unencrypted structure (the encryption dictionary, the page tree) with
// a dummy key in place of the password, and FPDF_GetSecurityHandlerError gives FPDF_ERR_PASSWORD.
// Whether qpdf had to rebuild the cross-reference table is kept for the structural check.
static FPDF_DOCUMENT loaded(FPDF_DOCUMENT document, const char* path, const void* data, size_t size, FPDF_BYTESTRING password) {
  unsigned long error = document ? FPDF_ERR_SUCCESS : FPDF_GetLastError();
  if (error == FPDF_ERR_PASSWORD) document = FPDF_CreateNewDocument();
  if (!document) {
    errno = (int)error;
    return nullptr;
  }
  LOCK;
  auto* d = new Doc();
  d->stock = document;
  d->error = error;
  d->password = error ? std::string(64, '0') : password ? password : "";
  d->q = std::make_unique<QPDF>();
  d->q->setSuppressWarnings(true);
  d->q->setPasswordIsHexKey(error);
  try {
    if (path) d->q->processFile(path, d->password.c_str());
    else {
      d->data.assign((const char*)data, size);
      d->q->processMemoryFile("memory", d->data.data(), d->data.size(), d->password.c_str());
    }
    for (auto& [og, entry] : d->q->getXRefTable()) {
      d->generations[og.getObj()] = og.getGen();
      d->firstNew = std::max(d->firstNew, og.getObj() + 1);
    }
    for (auto& warning : d->q->getWarnings())
      d->xrefRebuilt |= warning.getMessageDetail().find("reconstruct cross-reference table") != std::string::npos;
  } catch (std::exception&) {
    d->q.reset();
    if (error) {  // unreadable as well: refused as stock pdfium refuses it
      delete d;
      FPDF_CloseDocument(document);
      errno = (int)error;
      return nullptr;
    }
  }
  docs[document] = d;
  return document;
}

// A locked document is judged by the file's own cross-reference table, not by the empty stand-in.
EXPORT FPDF_BOOL FPDF_DocumentHasValidCrossReferenceTable(FPDF_DOCUMENT document) {
  STOCK(FPDF_DocumentHasValidCrossReferenceTable);
  {
    LOCK;
    Doc* d = doc_of(document);
    if (d && d->error) return !d->xrefRebuilt;
  }
  return real(document);
}

static std::string read_all(FPDF_FILEACCESS* file) {
  std::string s(file->m_FileLen, '\0');
  if (file->m_FileLen && !file->m_GetBlock(file->m_Param, 0, (unsigned char*)s.data(), file->m_FileLen)) s.clear();
  return s;
}

EXPORT FPDF_DOCUMENT FPDF_LoadDocument(FPDF_STRING file_path, FPDF_BYTESTRING password) {
  STOCK(FPDF_LoadDocument);
  return loaded(real(file_path, password), file_path, nullptr, 0, password);
}

EXPORT FPDF_DOCUMENT FPDF_LoadMemDocument(const void* data_buf, int size, FPDF_BYTESTRING password) {
  STOCK(FPDF_LoadMemDocument);
  return loaded(real(data_buf, size, password), nullptr, data_buf, size, password);
}

EXPORT FPDF_DOCUMENT FPDF_LoadMemDocument64(const void* data_buf, size_t size, FPDF_BYTESTRING password) {
  STOCK(FPDF_LoadMemDocument64);
  return loaded(real(data_buf, size, password), nullptr, data_buf, size, password);
}

EXPORT FPDF_DOCUMENT FPDF_LoadCustomDocument(FPDF_FILEACCESS* file, FPDF_BYTESTRING password) {
  STOCK(FPDF_LoadCustomDocument);
  FPDF_DOCUMENT document = real(file, password);
  std::string data = document || FPDF_GetLastError() == FPDF_ERR_PASSWORD ? read_all(file) : std::string();
  return loaded(document, nullptr, data.data(), data.size(), password);
}

EXPORT FPDF_AVAIL FPDFAvail_Create(FX_FILEAVAIL* file_avail, FPDF_FILEACCESS* file) {
  STOCK(FPDFAvail_Create);
  FPDF_AVAIL avail = real(file_avail, file);
  LOCK;
  if (avail) avails[avail] = file;
  return avail;
}

EXPORT void FPDFAvail_Destroy(FPDF_AVAIL avail) {
  STOCK(FPDFAvail_Destroy);
  { LOCK; avails.erase(avail); }
  real(avail);
}

EXPORT FPDF_DOCUMENT FPDFAvail_GetDocument(FPDF_AVAIL avail, FPDF_BYTESTRING password) {
  STOCK(FPDFAvail_GetDocument);
  FPDF_DOCUMENT document = real(avail, password);
  std::string data;
  if (document || FPDF_GetLastError() == FPDF_ERR_PASSWORD) { LOCK; auto it = avails.find(avail); if (it != avails.end()) data = read_all(it->second); }
  return loaded(document, nullptr, data.data(), data.size(), password);
}

EXPORT void FPDF_CloseDocument(FPDF_DOCUMENT document) {
  STOCK(FPDF_CloseDocument);
  {
    LOCK;
    auto it = docs.find(document);
    if (it != docs.end()) {
      Doc* d = it->second;
      release(d);
      for (auto p = pages.begin(); p != pages.end();) p = p->second.first == d ? pages.erase(p) : std::next(p);
      for (auto a = annots.begin(); a != annots.end();) a = std::get<0>(a->second) == d ? annots.erase(a) : std::next(a);
      docs.erase(it);
      delete d;
    }
  }
  real(document);
}

EXPORT FPDF_PAGE FPDF_LoadPage(FPDF_DOCUMENT document, int page_index) {
  STOCK(FPDF_LoadPage);
  FPDF_PAGE page = real(document, page_index);
  LOCK;
  auto it = docs.find(document);
  if (page && it != docs.end()) pages[page] = {it->second, page_index};
  return page;
}

EXPORT void FPDF_ClosePage(FPDF_PAGE page) {
  STOCK(FPDF_ClosePage);
  { LOCK; pages.erase(page); }
  real(page);
}

EXPORT FPDF_ANNOTATION FPDFPage_GetAnnot(FPDF_PAGE page, int index) {
  STOCK(FPDFPage_GetAnnot);
  FPDF_ANNOTATION annot = real(page, index);
  LOCK;
  auto it = pages.find(page);
  if (annot && it != pages.end()) annots[annot] = {it->second.first, it->second.second, index};
  return annot;
}

EXPORT void FPDFPage_CloseAnnot(FPDF_ANNOTATION annot) {
  STOCK(FPDFPage_CloseAnnot);
  { LOCK; annots.erase(annot); }
  real(annot);
}

// The stock removal is mirrored in qpdf's copy of the page so that annotation indices stay in step.
EXPORT FPDF_BOOL FPDFPage_RemoveAnnot(FPDF_PAGE page, int index) {
  STOCK(FPDFPage_RemoveAnnot);
  if (!real(page, index)) return false;
  LOCK;
  QPDFObjectHandle dict;
  auto it = pages.find(page);
  if (page_doc(page, &dict)) {
    auto list = dict.getKey("/Annots");
    if (list.isArray() && index < list.getArrayNItems()) list.eraseItem(index);
    for (auto& [a, at] : annots)
      if (std::get<0>(at) == it->second.first && std::get<1>(at) == it->second.second && std::get<2>(at) > index) std::get<2>(at)--;
  }
  return true;
}

EXPORT void* FPDFAnnot_GetDict(FPDF_ANNOTATION annot) {
  LOCK;
  auto it = annots.find(annot);
  if (it == annots.end()) return nullptr;
  auto [d, page, index] = it->second;
  if (!d->q) return nullptr;
  try {
    if (d->pages.empty()) d->pages = d->q->getAllPages();
    if (page >= (int)d->pages.size()) return nullptr;
    auto item = d->pages[page].getKey("/Annots").getArrayItem(index);
    return item.isDictionary() ? (item.isIndirect() ? handle_of(d, item) : handle_of(d, item, false, d->pages[page].getObjGen())) : nullptr;
  } catch (std::exception&) { return nullptr; }
}

EXPORT void* FPDFPage_GetDict(FPDF_PAGE page) {
  LOCK;
  QPDFObjectHandle dict;
  Doc* d = page_doc(page, &dict);
  return d ? handle_of(d, dict) : nullptr;
}

static QPDFObjectHandle embedded_files(Doc* d) {
  return get(get(d->q->getRoot(), "/Names"), "/EmbeddedFiles");
}

EXPORT FPDF_ATTACHMENT FPDFDoc_GetAttachment(FPDF_DOCUMENT document, int index) {
  STOCK(FPDFDoc_GetAttachment);
  FPDF_ATTACHMENT attachment = real(document, index);
  LOCK;
  Doc* d = doc_of(document);
  if (!attachment || !d) return attachment;
  try {
    QPDFNameTreeObjectHelper tree(embedded_files(d), *d->q);
    int i = 0;
    for (auto item : tree)
      if (i++ == index && item.second.isDictionary()) alias(attachment, handle_of(d, item.second));
  } catch (std::exception&) {}
  return attachment;
}

EXPORT FPDF_BOOL FPDFDoc_DeleteAttachment(FPDF_DOCUMENT document, int index) {
  STOCK(FPDFDoc_DeleteAttachment);
  if (!real(document, index)) return false;
  LOCK;
  if (Doc* d = doc_of(document)) {
    try {
      QPDFNameTreeObjectHelper tree(embedded_files(d), *d->q);
      std::string key;
      int i = 0;
      for (auto item : tree) if (i++ == index) key = item.first;
      tree.remove(key);
    } catch (std::exception&) {}
    for (auto it = aliases.begin(); it != aliases.end();) it = it->second.first == d ? aliases.erase(it) : std::next(it);
  }
  return true;
}

// Copies the object layer's edits into the document that stock pdfium wrote. Stock saves keep the
// object numbers, so an edited object replaces the one with its number; new objects are appended.
static void merge(Doc* d, QPDF& out) {
  std::map<QPDFObjGen, QPDFObjectHandle> fresh;
  std::function<QPDFObjectHandle(QPDFObjectHandle, bool)> copy = [&](QPDFObjectHandle o, bool top) {
    if (!top && o.isIndirect()) {
      QPDFObjGen og = o.getObjGen();
      if (og.getObj() < d->firstNew) return out.getObject(og);
      auto it = fresh.find(og);
      if (it != fresh.end()) return it->second;
      QPDFObjectHandle n = o.isStream() ? out.newStream() : out.makeIndirectObject(QPDFObjectHandle::newNull());
      fresh[og] = n;
      if (o.isStream()) {
        n.replaceDict(copy(o.getDict(), true));
        n.replaceStreamData(o.getRawStreamData(), copy(o.getDict().getKey("/Filter"), false), copy(o.getDict().getKey("/DecodeParms"), false));
      } else out.replaceObject(n.getObjGen(), copy(o, true));
      return n;
    }
    switch (o.getTypeCode()) {
    case ::ot_boolean: return QPDFObjectHandle::newBool(o.getBoolValue());
    case ::ot_integer: return QPDFObjectHandle::newInteger(o.getIntValue());
    case ::ot_real: return QPDFObjectHandle::newReal(o.getRealValue());
    case ::ot_string: return QPDFObjectHandle::newString(o.getStringValue());
    case ::ot_name: return QPDFObjectHandle::newName(o.getName());
    case ::ot_array: {
      auto a = QPDFObjectHandle::newArray();
      for (auto& item : o.getArrayAsVector()) a.appendItem(copy(item, false));
      return a;
    }
    case ::ot_dictionary: {
      auto n = QPDFObjectHandle::newDictionary();
      for (auto& key : o.getKeys()) n.replaceKey(key, copy(o.getKey(key), false));
      return n;
    }
    default: return QPDFObjectHandle::newNull();
    }
  };
  for (auto& og : d->dirty) {
    auto o = d->q->getObject(og);
    if (og.getObj() >= d->firstNew) continue;  // reached through the objects that refer to it
    if (o.isStream()) out.getObject(og).replaceDict(copy(o.getDict(), true));
    else out.replaceObject(og, copy(o, true));
  }
  if (d->trailerDirty) {
    auto from = d->q->getTrailer(), to = out.getTrailer();
    static const std::set<std::string> own{"/Size", "/Prev", "/XRefStm", "/Encrypt", "/ID", "/Root", "/Type", "/W", "/Index", "/Length", "/Filter", "/DecodeParms"};
    for (auto& key : from.getKeys()) if (!own.count(key)) to.replaceKey(key, copy(from.getKey(key), false));
    if (!from.hasKey("/Info")) to.removeKey("/Info");
  }
}

struct Sink : FPDF_FILEWRITE {
  std::string bytes;
};

static int save(FPDF_DOCUMENT document, FPDF_FILEWRITE* file, FPDF_DWORD flags, int version, bool withVersion) {
  STOCK(FPDF_SaveAsCopy);
  static auto realWithVersion = reinterpret_cast<decltype(&FPDF_SaveWithVersion)>(stock_sym("FPDF_SaveWithVersion"));
  const FPDF_DWORD removeUnreferenced = 1u << 4;  // pdfiumex only: qpdf writes only what is referred to
  LOCK;
  Doc* d = doc_of(document);
  if (d && d->error) return false;  // opened locked: what it holds cannot be written back
  bool edited = d && (!d->dirty.empty() || d->trailerDirty || (flags & removeUnreferenced));
  flags &= ~removeUnreferenced;
  Sink sink;
  sink.version = 1;
  sink.WriteBlock = [](FPDF_FILEWRITE* self, const void* data, unsigned long size) {
    static_cast<Sink*>(self)->bytes.append((const char*)data, size);
    return 1;
  };
  FPDF_FILEWRITE* target = edited ? &sink : file;
  if (!(withVersion ? realWithVersion(document, target, flags, version) : real(document, target, flags))) return false;
  if (!edited) return true;
  try {
    QPDF out;
    out.setSuppressWarnings(true);
    out.processMemoryFile("saved", sink.bytes.data(), sink.bytes.size(), flags == FPDF_REMOVE_SECURITY ? "" : d->password.c_str());
    merge(d, out);
    QPDFWriter writer(out);
    writer.setOutputMemory();
    writer.write();
    auto buffer = writer.getBufferSharedPointer();
    return file->WriteBlock(file, buffer->getBuffer(), buffer->getSize());
  } catch (std::exception&) { return false; }
}

EXPORT FPDF_BOOL FPDF_SaveAsCopy(FPDF_DOCUMENT document, FPDF_FILEWRITE* file_write, FPDF_DWORD flags) {
  return save(document, file_write, flags, 0, false);
}

EXPORT FPDF_BOOL FPDF_SaveWithVersion(FPDF_DOCUMENT document, FPDF_FILEWRITE* file_write, FPDF_DWORD flags, int version) {
  return save(document, file_write, flags, version, true);
}

std::string utf16le(const std::string& s) {
  std::string out;
  auto unit = [&](unsigned u) { out += (char)(u & 0xff); out += (char)(u >> 8); };
  for (size_t i = 0; i < s.size();) {
    unsigned char c = s[i];
    int n = c < 0x80 ? 0 : c < 0xe0 ? 1 : c < 0xf0 ? 2 : 3;
    unsigned cp = n == 0 ? c : c & (0x3f >> n);
    for (int k = 1; k <= n && i + k < s.size(); k++) cp = (cp << 6) | (s[i + k] & 0x3f);
    i += n + 1;
    if (cp >= 0x10000) { cp -= 0x10000; unit(0xd800 | (cp >> 10)); unit(0xdc00 | (cp & 0x3ff)); }
    else unit(cp);
  }
  unit(0);
  return out;
}

std::string from_wide(FPDF_WIDESTRING w) {
  std::string out;
  for (; w && *w; w++) {
    unsigned cp = *w;
    if (cp >= 0xd800 && cp < 0xdc00 && w[1] >= 0xdc00 && w[1] < 0xe000) cp = 0x10000 + ((cp - 0xd800) << 10) + (*++w - 0xdc00);
    if (cp < 0x80) out += (char)cp;
    else if (cp < 0x800) { out += (char)(0xc0 | cp >> 6); out += (char)(0x80 | (cp & 0x3f)); }
    else if (cp < 0x10000) { out += (char)(0xe0 | cp >> 12); out += (char)(0x80 | ((cp >> 6) & 0x3f)); out += (char)(0x80 | (cp & 0x3f)); }
    else { out += (char)(0xf0 | cp >> 18); out += (char)(0x80 | ((cp >> 12) & 0x3f)); out += (char)(0x80 | ((cp >> 6) & 0x3f)); out += (char)(0x80 | (cp & 0x3f)); }
  }
  return out;
}

QPDFObjectHandle get(QPDFObjectHandle o, const std::string& key) {
  return o.isInitialized() && o.isDictionary() && o.hasKey(key) ? o.getKey(key) : QPDFObjectHandle::newNull();
}

std::string raw_text(QPDFObjectHandle o) {
  switch (o.getTypeCode()) {
  case ::ot_string: return o.getStringValue();
  case ::ot_name: return o.getName().substr(1);
  case ::ot_integer: return std::to_string(o.getIntValue());
  case ::ot_real: return o.getRealValue();
  case ::ot_boolean: return o.getBoolValue() ? "true" : "false";
  default: return "";
  }
}

std::string text_of(QPDFObjectHandle o) {
  if (o.isString()) return o.getUTF8Value();
  if (o.isStream()) {
    try {
      auto data = o.getStreamData();
      return QPDFObjectHandle::newString(std::string((const char*)data->getBuffer(), data->getSize())).getUTF8Value();
    } catch (std::exception&) { return ""; }
  }
  return raw_text(o);
}

unsigned long put(const std::string& s, void* buffer, unsigned long length) {
  if (buffer && length >= s.size()) memcpy(buffer, s.data(), s.size());
  return s.size();
}

QPDFObjectHandle resolve_dest(Doc* d, QPDFObjectHandle dest) {
  for (int depth = 0; depth < 2 && (dest.isName() || dest.isString()); depth++) {
    auto root = d->q->getRoot();
    QPDFObjectHandle found;
    if (dest.isName()) found = get(get(root, "/Dests"), dest.getName());
    else if (get(get(root, "/Names"), "/Dests").isDictionary()) {
      QPDFNameTreeObjectHelper tree(get(get(root, "/Names"), "/Dests"), *d->q);
      tree.findObject(dest.getUTF8Value(), found);
    }
    if (!found.isInitialized() || found.isNull()) found = get(get(root, "/Dests"), "/" + raw_text(dest));
    dest = found.isDictionary() ? get(found, "/D") : found;
  }
  if (dest.isDictionary()) dest = get(dest, "/D");
  return dest.isInitialized() && dest.isArray() ? dest : QPDFObjectHandle();
}
