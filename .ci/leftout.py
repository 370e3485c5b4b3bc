#!/usr/bin/env python3
# Recomputes the left-out list: builds src/, leaves out each file with errors, until it builds.
# Writes the list into src/PelroZo.csproj and the README's "Left out of the build" section.
import re, subprocess, sys, os, collections
root = sys.argv[1] if len(sys.argv) > 1 else "."
proj = os.path.join(root, "src/PelroZo.csproj")
pdir = os.path.dirname(os.path.abspath(proj))
excl = set()
waits = collections.defaultdict(list)
def write(excl):
    items = "\n".join('    <Compile Remove="%s" />' % f for f in sorted(excl))
    txt = open(proj).read()
    txt = re.sub(r'(<!-- Files that don.t compile yet.*?-->\n  <ItemGroup>\n)(.*?)(  </ItemGroup>)', lambda m: m.group(1) + (items + "\n" if items else "") + m.group(3), txt, flags=re.S)
    open(proj, "w").write(txt)
while True:
    write(excl)
    out = subprocess.run(["dotnet", "build", proj, "-nologo", "-v", "q", "-clp:NoSummary"], capture_output=True, text=True).stdout
    errs = set()
    for line in out.splitlines():
        m = re.match(r'^(.*?\.cs)\(\d+,\d+\): error (CS\d+): (.*) \[', line)
        if m:
            f = os.path.relpath(m.group(1), pdir)
            if f in excl: continue
            errs.add(f)
            names = re.findall(r"'([A-Za-z0-9_.<>]+)'", m.group(3))
            name = names[0] if names else m.group(2)
            if m.group(2) == "CS0234" and len(names) >= 2:  # 'X' does not exist in the namespace 'N'
                name = names[1] + "." + names[0]
            if m.group(2) == "CS1061" and len(names) >= 2:  # 'Type' does not contain 'Member'
                name = names[0] + "." + names[1]
            if name not in waits[f]:
                waits[f].append(name)
    print(len(excl), "excluded; new error files:", len(errs), flush=True)
    if not errs:
        if re.search(r"error", out):
            print(out[-3000:])
        break
    excl |= errs
readme = os.path.join(root, "README.md")
if os.path.exists(readme):
    lines = []
    for f in sorted(excl):
        w = waits[f]
        lines.append("- `src/%s`: %s%s" % (f.replace("\\", "/"), ", ".join(w[:6]), " …" if len(w) > 6 else ""))
    txt = open(readme).read()
    body = "<!-- left-out list: regenerated from the build's errors -->\n%d of %d files are left out; each waits for the names after it.\n\n%s\n<!-- end left-out list -->" % (
        len(excl), sum(1 for dp, dn, fn in os.walk(pdir) if "/obj" not in dp and "/bin" not in dp for x in fn if x.endswith(".cs")), "\n".join(lines))
    txt = re.sub(r"<!-- left-out list.*?<!-- end left-out list -->", lambda m: body, txt, flags=re.S)
    open(readme, "w").write(txt)
